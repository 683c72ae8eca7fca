/*
 * Names an accelerometer export "Accelerometer" and puts its log next to the output directory:
 * "out/acc" gives "out/acc.log".
 */
using UI.Core.IAP;

namespace UI.Core.DeviceDataExport
{
	internal sealed class AccelerometerExport : DeviceDataExportBase
	{
		public AccelerometerExport(string fmType, string imei, string directory) : base(fmType, imei, directory)
		{

		}

		public override string DataName => "Accelerometer";

		public override string LogPath => $"{OutputDirectory}.log";
	}
}
