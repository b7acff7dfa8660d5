using System.IO;

namespace SCleaner
{
	/// <summary>
	/// The program's language table: one text a line, read from a plain text file.
	/// </summary>
	public class Language
	{
		private readonly string[] lines;

		public Language(string file)
		{
			lines = File.ReadAllLines(file);
		}

		/// <summary>
		/// Line index (from 0) of the table; empty where the table has no such line.
		/// </summary>
		public string s(int index)
		{
			return index < lines.Length ? lines[index] : string.Empty;
		}
	}
}
