/*
 * Names a dump export "Dump" and puts its log inside the output directory, as the formatted name
 * plus ".log".
 */
using System.IO;
using UI.Core.IAP;

namespace UI.Core.DeviceDataExport
{
	public sealed class DumpExport : DeviceDataExportBase
	{
		public DumpExport(string fmType, string imei, string directory) : base(fmType, imei, directory)
		{

		}

		public override string DataName => "Dump";

		public override string LogPath => Path.Combine(OutputDirectory, $"{FormatedName}.log");
	}
}
