/*
 * Tests WipeFileBase through its two wipers, using temporary files filled with the letter A.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace SCleaner.Tests
{
	public class WipeFileTests
	{
		private static string NewFile(int length)
		{
			string file = Path.GetTempFileName();
			File.WriteAllBytes(file, Enumerable.Repeat((byte)'A', length).ToArray());
			return file;
		}

		[Fact]
		public void RandomOverwriteKeepsLengthLosesContentAndReaches100()
		{
			string file = NewFile(200000);
			List<int> percentages = new List<int>();
			WipeFileBase wiper = new RandomOverwrite();
			wiper.StatusChange += delegate(string name, int percentage) { percentages.Add(percentage); return false; };

			wiper.WipeFile(file);

			byte[] wiped = File.ReadAllBytes(file);
			Assert.Equal(200000, wiped.Length);
			// Random data would give about 200000 / 256, roughly 780, A bytes, far below the 10000
			// limit.
			Assert.True(wiped.Count(b => b == (byte)'A') < 10000);
			// Blocks of 65535 bytes report 32, 65 and 98 percent, and the last 3395 bytes bring
			// done to 200000, hence 100.
			Assert.Equal(100, percentages.Last());
			File.Delete(file);
		}

		[Fact]
		public void GutmannStopsWhenTheHandlerSaysSoAndLeavesTheStreamOpen()
		{
			string file = NewFile(300000);
			int calls = 0;
			WipeFileBase wiper = new Gutmann();
			wiper.StatusChange += delegate(string name, int percentage) { calls++; return true; };

			using (FileStream stream = File.Open(file, FileMode.Open, FileAccess.Write))
			{
				wiper.WipeFile(stream);
				Assert.True(stream.CanWrite);
			}

			byte[] content = File.ReadAllBytes(file);
			// The handler stops the wipe after the first block. Only 65535 of the 300000 bytes are
			// written in pass 0, so the last byte is still A.
			Assert.Equal(1, calls);
			Assert.Equal(300000, content.Length);
			Assert.Equal((byte)'A', content[content.Length - 1]);
			File.Delete(file);
		}
	}
}
