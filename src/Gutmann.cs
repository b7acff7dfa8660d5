/*
 * A 35-pass wiper for WipeFileBase. Passes 0 to 3 and 31 to 34 take bytes from a cryptographic
 * random generator, and passes 4 to 30 repeat one fixed three-byte table entry across the whole
 * block.
 */
using System.Security.Cryptography;

namespace SCleaner
{
	/// <summary>
	/// Gutmann's 35 passes: 4 random, his 27 fixed patterns, 4 random.
	/// </summary>
	public class Gutmann : WipeFileBase
	{
		/// <summary>
		/// There are 27 entries, and each is exactly three bytes long.
		/// </summary>
		private static readonly byte[][] Patterns = new byte[][] {
			new byte[] { 0x55, 0x55, 0x55 }, new byte[] { 0xAA, 0xAA, 0xAA },
			new byte[] { 0x92, 0x49, 0x24 }, new byte[] { 0x49, 0x24, 0x92 }, new byte[] { 0x24, 0x92, 0x49 },
			new byte[] { 0x00, 0x00, 0x00 }, new byte[] { 0x11, 0x11, 0x11 }, new byte[] { 0x22, 0x22, 0x22 },
			new byte[] { 0x33, 0x33, 0x33 }, new byte[] { 0x44, 0x44, 0x44 }, new byte[] { 0x55, 0x55, 0x55 },
			new byte[] { 0x66, 0x66, 0x66 }, new byte[] { 0x77, 0x77, 0x77 }, new byte[] { 0x88, 0x88, 0x88 },
			new byte[] { 0x99, 0x99, 0x99 }, new byte[] { 0xAA, 0xAA, 0xAA }, new byte[] { 0xBB, 0xBB, 0xBB },
			new byte[] { 0xCC, 0xCC, 0xCC }, new byte[] { 0xDD, 0xDD, 0xDD }, new byte[] { 0xEE, 0xEE, 0xEE },
			new byte[] { 0xFF, 0xFF, 0xFF },
			new byte[] { 0x92, 0x49, 0x24 }, new byte[] { 0x49, 0x24, 0x92 }, new byte[] { 0x24, 0x92, 0x49 },
			new byte[] { 0x6D, 0xB6, 0xDB }, new byte[] { 0xB6, 0xDB, 0x6D }, new byte[] { 0xDB, 0x6D, 0xB6 }
		};
		private const int RandomPasses = 4;

		private readonly RandomNumberGenerator random = RandomNumberGenerator.Create();

		protected override int Passes
		{
			get { return RandomPasses + Patterns.Length + RandomPasses; }
		}

		protected override void FillBlock(int pass, byte[] block)
		{
			// With 4 random passes and 27 entries, pass 4 uses entry 0 and pass 30 uses entry 26,
			// while pass 31 is random again.
			if (pass < RandomPasses || pass >= RandomPasses + Patterns.Length)
			{
				random.GetBytes(block);
				return;
			}
			byte[] pattern = Patterns[pass - RandomPasses];
			// Starts again at the entry's first byte in each block.
			for (int i = 0; i < block.Length; i++)
				block[i] = pattern[i % pattern.Length];
		}
	}
}
