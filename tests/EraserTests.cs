/*
 * Checks that the Eraser window lists each file once, however it was added, and shows the count in
 * its status bar.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SCleaner.Tests
{
	public class EraserTests
	{
		/// <summary>
		/// Searches nested controls depth-first and returns the first control of type T, or null if
		/// there is none.
		/// </summary>
		private static T Find<T>(Control parent) where T : Control
		{
			foreach (Control control in parent.Controls)
			{
				T found = control as T ?? Find<T>(control);
				if (found != null)
					return found;
			}
			return null;
		}

		[Fact]
		public void OpensAndListsEachFileOnceWithTheCount()
		{
			string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
			Directory.CreateDirectory(Path.Combine(folder, "sub"));
			File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
			File.WriteAllText(Path.Combine(folder, "sub", "b.txt"), "b");

			using (Eraser eraser = new Eraser())
			{
				// a.txt is added three times: alone, through its folder, and alone again.
				// sub/b.txt comes from the folder walk, so two distinct files are expected.
				eraser.AddFile(Path.Combine(folder, "a.txt"));
				eraser.AddFiles(folder);
				eraser.AddFile(Path.Combine(folder, "a.txt"));

				ListView list = Find<ListView>(eraser);
				Assert.Equal(new[] { "a.txt", "b.txt" }, list.Items.Cast<ListViewItem>().Select(item => item.Text).OrderBy(name => name));
				Assert.Equal("Name", list.Columns[0].Text);
				Assert.Equal("2 files in the list", Find<StatusStrip>(eraser).Items[0].Text);
			}
			Directory.Delete(folder, true);
		}
	}
}
