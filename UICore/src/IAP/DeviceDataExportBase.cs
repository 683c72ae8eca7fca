using System.IO;

namespace UI.Core.IAP
{
	/// <summary>
	/// Names what one export of device data writes: "&lt;fmType&gt;_&lt;imei&gt;_&lt;data name&gt;" in the
	/// directory given.
	/// </summary>
	public abstract class DeviceDataExportBase
	{
		private readonly string _fmType;
		private readonly string _imei;
		private readonly string _directory;

		protected DeviceDataExportBase(string fmType, string imei, string directory)
		{
			_fmType = fmType;
			_imei = imei;
			_directory = directory;
		}

		public abstract string DataName { get; }

		public abstract string LogPath { get; }

		public string FormatedName => $"{_fmType}_{_imei}_{DataName}";

		public string OutputDirectory => Path.Combine(_directory, FormatedName);
	}
}
