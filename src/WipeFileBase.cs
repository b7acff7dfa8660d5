using System;
using System.IO;

namespace SCleaner
{
	/// <summary>
	/// Overwrites a file's bytes in place, pass by pass, keeping its length.
	/// </summary>
	public abstract class WipeFileBase
	{
		/// <summary>
		/// Raised as the overwrite proceeds; returning true stops it.
		/// </summary>
		public delegate bool EraseStatusChanged(string filename, int percentage);
		public event EraseStatusChanged StatusChange;

		// A multiple of 3, so three-byte patterns stay aligned from one block to the next.
		private const int BlockSize = 3 * 21845;

		protected abstract int Passes { get; }

		/// <summary>
		/// Fills the block written by the given pass (counted from 0).
		/// </summary>
		protected abstract void FillBlock(int pass, byte[] block);

		public void WipeFile(string filename)
		{
			using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Write, FileShare.None))
			{
				WipeFile(stream);
			}
		}

		/// <summary>
		/// Leaves the stream open, so its caller can close it and delete the file.
		/// </summary>
		public void WipeFile(FileStream stream)
		{
			long length = stream.Length;
			long total = length * Passes;
			long done = 0;
			byte[] block = new byte[BlockSize];

			for (int pass = 0; pass < Passes; pass++)
			{
				stream.Seek(0, SeekOrigin.Begin);
				for (long left = length; left > 0; )
				{
					int count = (int)Math.Min(left, block.Length);
					FillBlock(pass, block);
					stream.Write(block, 0, count);
					left -= count;
					done += count;
					if (StatusChange != null && StatusChange(stream.Name, (int)(done * 100 / total)))
					{
						stream.Flush(true);
						return;
					}
				}
				stream.Flush(true);
			}
			if (length == 0 && StatusChange != null)
				StatusChange(stream.Name, 100);
		}
	}
}
