/*
 * Reports whether the operating system and the running process are 64-bit.
 */
using System;

namespace SCleaner.Helper
{
	public static class SystemEnvironment
	{
		public static bool Is64BitOperatingSystem()
		{
			return Environment.Is64BitOperatingSystem;
		}

		public static bool Is64BitProcess()
		{
			return Environment.Is64BitProcess;
		}
	}
}
