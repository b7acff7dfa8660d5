/*
 * Stores and reads named string and 32-bit integer settings under one per-user registry key,
 * opening and disposing the key on each call. Getters write the default back when nothing usable
 * is read, and registry errors are swallowed.
 */
using System;
using Microsoft.Win32;

namespace SCleaner
{
	public static class AppSettingsManager
	{
		private static RegistryKey GetAppSettingsKey()
		{
			AppSettingsManager.regkey = "SOFTWARE\\SELSARIA\\TotalMBCleaned";
			if (AppSettingsManager.regkey.Length == 0)
			{
				throw new Exception("AppSettingsManager reg key empty!");
			}
			// CreateSubKey opens the key or creates it if absent, so a first-time read still gets
			// a writable key.
			return Registry.CurrentUser.CreateSubKey(AppSettingsManager.regkey, RegistryKeyPermissionCheck.ReadWriteSubTree);
		}

		public static void SetValueString(string name, string value)
		{
			try
			{
				using (RegistryKey appSettingsKey = AppSettingsManager.GetAppSettingsKey())
					appSettingsKey.SetValue(name, value, RegistryValueKind.String);
			}
			catch (Exception)
			{
			}
		}

		public static string GetValueString(string name, string defaultV)
		{
			// Stays null if the value is missing, the key fails to open, or the stored value is
			// not a string and the cast throws.
			string text = null;
			try
			{
				using (RegistryKey appSettingsKey = AppSettingsManager.GetAppSettingsKey())
					text = (string)appSettingsKey.GetValue(name, null);
			}
			catch (Exception)
			{
			}
			if (text == null)
			{
				AppSettingsManager.SetValueString(name, defaultV);
				return defaultV;
			}
			return text;
		}

		public static void SetValueInt32(string name, int value)
		{
			try
			{
				using (RegistryKey appSettingsKey = AppSettingsManager.GetAppSettingsKey())
					appSettingsKey.SetValue(name, value, RegistryValueKind.DWord);
			}
			catch (Exception)
			{
			}
		}

		public static int GetValueInt32(string name, int defaultV)
		{
			// Stays defaultV when the key fails to open or the stored value is not a boxed int and
			// the cast throws.
			int result = defaultV;
			try
			{
				using (RegistryKey appSettingsKey = AppSettingsManager.GetAppSettingsKey())
					result = (int)appSettingsKey.GetValue(name, defaultV);
			}
			catch (Exception)
			{
			}
			// A stored value equal to the default looks the same as a missing one, so it is
			// rewritten too; with default 5 and stored 5, 5 is written again.
			if (result == defaultV)
			{
				AppSettingsManager.SetValueInt32(name, defaultV);
				return defaultV;
			}
			return result;
		}

		private static string regkey = "";
	}
}
