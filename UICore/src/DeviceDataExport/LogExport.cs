/*
 * Names a log export "Log", whose log file sits inside the output directory, named by the
 * formatted name plus ".log".
 */
using System.IO;
using UI.Core.IAP;

namespace UI.Core.DeviceDataExport
{
	public sealed class LogExport : DeviceDataExportBase
	{
		public LogExport(string fmType, string imei, string directory) : base(fmType, imei, directory)
		{

		}

		public override string DataName => "Log";

		public override string LogPath => Path.Combine(OutputDirectory, $"{FormatedName}.log");
	}
}
