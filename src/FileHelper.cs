namespace SCleaner
{
	public static class FileHelper
	{
		/// <summary>
		/// A readable size: bytes, KB, MB or GB.
		/// </summary>
		public static string GetFileSize(ulong bytes)
		{
			if (bytes < 1024)
				return bytes + " bytes";
			if (bytes < 1024 * 1024)
				return (bytes / 1024.0).ToString("0.##") + " KB";
			if (bytes < 1024 * 1024 * 1024)
				return (bytes / (1024.0 * 1024)).ToString("0.##") + " MB";
			return (bytes / (1024.0 * 1024 * 1024)).ToString("0.##") + " GB";
		}
	}
}
