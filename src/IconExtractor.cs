using System.Drawing;
using System.Windows.Forms;

namespace SCleaner
{
	public static class IconExtractor
	{
		public enum IconSize
		{
			Small,
			Large
		}

		/// <summary>
		/// The file's associated icon at the given size.
		/// </summary>
		public static Icon GetFileIcon(string path, IconSize size)
		{
			using (Icon icon = Icon.ExtractAssociatedIcon(path))
			{
				return new Icon(icon, size == IconSize.Small ? SystemInformation.SmallIconSize : SystemInformation.IconSize);
			}
		}
	}
}
