/*
 * A one-pass wiper: every block that WipeFileBase requests is filled afresh from a cryptographic
 * random generator.
 */
using System.Security.Cryptography;

namespace SCleaner
{
	/// <summary>
	/// One pass of random bytes.
	/// </summary>
	public class RandomOverwrite : WipeFileBase
	{
		private readonly RandomNumberGenerator random = RandomNumberGenerator.Create();

		protected override int Passes
		{
			get { return 1; }
		}

		protected override void FillBlock(int pass, byte[] block)
		{
			random.GetBytes(block);
		}
	}
}
