/*
 * Names a certificate-files export "Certificate_Files" and uses the base's formatted name,
 * unchanged, as its log path.
 */
using UI.Core.IAP;

namespace UI.Core.DeviceDataExport
{
	public sealed class CertificateFilesExport : DeviceDataExportBase
	{
		public CertificateFilesExport(string fmType, string imei, string directory) : base(fmType, imei, directory)
		{

		}

		public override string DataName => "Certificate_Files";

		public override string LogPath => FormatedName;
	}
}
