using System;
using System.Collections.Generic;
using System.IO;

namespace SCleaner
{
	/// <summary>
	/// Walks a folder and every folder below it, raising Files with each folder's files.
	/// </summary>
	public class FileSearch
	{
		/// <summary>
		/// Returning true stops the walk.
		/// </summary>
		public delegate bool FilesFound(FileInfo[] files);
		public event FilesFound Files;

		public void Find(string folder)
		{
			Walk(folder);
		}

		/// <summary>
		/// Returns true once a handler has asked to stop. A folder that is missing, empty-named or
		/// unreadable is skipped.
		/// </summary>
		private bool Walk(string folder)
		{
			FileInfo[] files;
			DirectoryInfo[] folders;
			try
			{
				if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
					return false;
				DirectoryInfo directory = new DirectoryInfo(folder);
				files = directory.GetFiles();
				folders = directory.GetDirectories();
			}
			catch (Exception)
			{
				return false;
			}

			if (Files != null && Files(files))
				return true;
			foreach (DirectoryInfo sub in folders)
			{
				if (Walk(sub.FullName))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Every file under the folder.
		/// </summary>
		public static FileInfo[] DirectFind(string folder)
		{
			List<FileInfo> found = new List<FileInfo>();
			FileSearch search = new FileSearch();
			search.Files += delegate(FileInfo[] files) { found.AddRange(files); return false; };
			search.Find(folder);
			return found.ToArray();
		}
	}
}
