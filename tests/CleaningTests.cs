/*
 * End-to-end tests of the cleaning tasks. Most of them run SCleanerController.Main through Run,
 * which captures what it prints, and then check files, a SQLite database or registry values. Each
 * test instance gets its own temporary folder and saves the Exceptions and WipeFiles settings,
 * resetting them for the test and restoring them in Dispose. Parallel runs are turned off because
 * the tests change process-wide state: console output, environment variables, the current
 * directory, settings and registry keys.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using SCleaner.Cleaning;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SCleaner.Tests
{
	public class CleaningTests : IDisposable
	{
		private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		/// <summary>
		/// Field initializers run before the constructor body, so these fields hold the values as
		/// they were before the reset below.
		/// </summary>
		private readonly string exceptions = AppSettingsManager.GetValueString("Exceptions", "");
		private readonly int wipeFiles = AppSettingsManager.GetValueInt32("WipeFiles", 0);

		public CleaningTests()
		{
			AppSettingsManager.SetValueString("Exceptions", "");
			AppSettingsManager.SetValueInt32("WipeFiles", 0);
		}

		public void Dispose()
		{
			AppSettingsManager.SetValueString("Exceptions", exceptions);
			AppSettingsManager.SetValueInt32("WipeFiles", wipeFiles);
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// The name is relative to the test folder and may hold '/' subfolders, which are created
		/// first.
		/// </summary>
		private string Make(string name, string content)
		{
			string file = Path.Combine(folder, name);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, content);
			return file;
		}

		// Runs the program's start with the given words and returns what it printed.
		private static string Run(params string[] args)
		{
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				SCleanerController.Main(args);
			}
			finally
			{
				// Restored in finally, so a throwing Main does not leave later output captured.
				Console.SetOut(console);
			}
			return output.ToString();
		}

		[Fact]
		public void CookiesAreRemovedOrEmptied()
		{
			// On Unix, .NET takes the application-data and local-application-data folders from
			// these variables, so the browser paths land inside the test folder.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(folder, "config"));
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(folder, "data"));
			string opera = Make("config/Opera/Opera/cookies4.dat", "c");
			string profile = "config/Mozilla/Firefox/Profiles/p.default/";
			// BrowserHelper.GetNetscapeMozillaProfileFiles finds profiles by their prefs.js under
			// the Mozilla folder, which here is config/Mozilla.
			Make(profile + "prefs.js", "user_pref(\"a\", 1);");
			// The file holds a header line and one cookie line. After the run only the header is
			// expected to remain, and the same holds for cookperm.txt.
			string cookiesTxt = Make(profile + "cookies.txt", "# Netscape HTTP Cookie File\n.example.com\tTRUE\t/\tFALSE\t0\tname\tvalue\n");
			string cookperm = Make(profile + "cookperm.txt", "# permissions\nexample.com 0 1\n");
			string chrome = Make("data/Google/Chrome/User Data/Default/Cookies", "c");
			string sqlite = Path.Combine(folder, profile + "cookies.sqlite");
			// A cookies.sqlite with one row in moz_cookies. The task is expected to empty the
			// table but keep the table itself.
			using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + sqlite))
			{
				connection.Open();
				new SQLiteCommand("CREATE TABLE moz_cookies (name TEXT); INSERT INTO moz_cookies VALUES ('a');", connection).ExecuteNonQuery();
			}

			string output;
			try
			{
				output = Run("cookies");
			}
			finally
			{
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
				Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
			}

			// RunTasks prints each CleanTaskInfo that is reported through CleanEvent by its enum
			// name.
			Assert.Contains("CookiesMozilla", output);
			Assert.False(File.Exists(opera));
			Assert.False(File.Exists(chrome));
			Assert.Equal(new[] { "# Netscape HTTP Cookie File" }, File.ReadAllLines(cookiesTxt));
			Assert.Equal(new[] { "# permissions" }, File.ReadAllLines(cookperm));
			using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + sqlite))
			{
				connection.Open();
				// SQLite returns COUNT as a 64-bit integer, hence 0L.
				Assert.Equal(0L, new SQLiteCommand("SELECT COUNT(*) FROM moz_cookies", connection).ExecuteScalar());
			}
		}

		[Fact]
		public void JunkKeepsExceptionsFromTheSettingsAndWipesBeforeDeleting()
		{
			// The pattern *x.tmp should spare x.tmp. WipeFiles 1 makes CreateDeleter overwrite
			// each file with RandomOverwrite before deleting it.
			AppSettingsManager.SetValueString("Exceptions", "*x.tmp");
			AppSettingsManager.SetValueInt32("WipeFiles", 1);
			// On Unix the backslash is an ordinary name character, so these files sit in a folder
			// literally named C:\ inside the test folder.
			string a = Make("C:\\/a.tmp", "secret");
			string b = Make("C:\\/sub/b.OLD", "b");
			string c = Make("C:\\/c.txt", "c");
			string x = Make("C:\\/x.tmp", "x");
			// A second name for a.tmp's content shows whether it was overwritten before the delete.
			string link = Path.Combine(folder, "a.link");
			// ln without -s makes a hard link. Waiting for it to finish ensures the link exists
			// before the run.
			Process.Start("ln", "\"" + a + "\" \"" + link + "\"").WaitForExit();

			string current = Environment.CurrentDirectory;
			// A drive-style path such as C:\ is not rooted on Unix and resolves against the
			// current directory, so the files made above are reached through the test folder.
			Environment.CurrentDirectory = folder;
			try
			{
				Run("junk");
			}
			finally
			{
				Environment.CurrentDirectory = current;
			}

			Assert.False(File.Exists(a));
			Assert.False(File.Exists(b));
			Assert.True(File.Exists(c));
			Assert.True(File.Exists(x));
			// RandomOverwrite keeps the length, which is six bytes for "secret", while the content
			// changes.
			Assert.Equal(6, new FileInfo(link).Length);
			Assert.NotEqual("secret", File.ReadAllText(link));
		}

		[Fact]
		public void FileDeleterKeepsExceptionsAndMissingFilesUnannounced()
		{
			FileDeleter deleter = new FileDeleter(new[] { "*/keep*.txt", "*/a?.log" });
			List<string> announced = new List<string>();
			deleter.FileDeleting += delegate(string filename) { announced.Add(Path.GetFileName(filename)); };
			string[] files = { Make("keep1.txt", "k"), Make("ab.log", "k"), Make("a.log", "d"), Make("abc.log", "d") };

			foreach (string file in files)
				deleter.DeleteFile(file);
			// A missing file is expected neither to throw nor to be announced.
			deleter.DeleteFile(Path.Combine(folder, "missing.txt"));

			Assert.Equal(new[] { "a.log", "abc.log" }, announced);
			Assert.True(File.Exists(files[0]));
			Assert.True(File.Exists(files[1]));
			Assert.False(File.Exists(files[2]));
			Assert.False(File.Exists(files[3]));
		}

		private const string FlashKey = @"SOFTWARE\Microsoft\Internet Explorer\ActiveX Compatibility\{D27CDB6E-AE6D-11cf-96B8-444553540000}";

		[Fact]
		public void FlashIsSwitchedAndAMissingKeyThrows()
		{
			// The key must exist first; the last assertion shows that starting a flash task
			// without it throws.
			Registry.LocalMachine.CreateSubKey(FlashKey).Close();
			try
			{
				// A null deleter is enough here, because CreateTask passes the deleter only to the
				// cookie and junk tasks.
				SCleanerController.CreateTask("flash-off", null).StartTask();
				Assert.Equal("1", Registry.LocalMachine.OpenSubKey(FlashKey).GetValue("Compatibility Flags"));
				SCleanerController.CreateTask("flash-on", null).StartTask();
				Assert.Equal("0", Registry.LocalMachine.OpenSubKey(FlashKey).GetValue("Compatibility Flags"));
			}
			finally
			{
				Registry.LocalMachine.DeleteSubKeyTree(FlashKey);
			}
			Assert.ThrowsAny<Exception>(() => SCleanerController.CreateTask("flash-off", null).StartTask());
		}

		[Fact]
		public void FormSuggestWritesTheRestThenRethrows()
		{
			const string main = @"Software\Microsoft\Internet Explorer\Main";
			const string settings = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
			const string lsa = @"SYSTEM\CurrentControlSet\Control\Lsa";
			Registry.CurrentUser.CreateSubKey(main).Close();
			Registry.CurrentUser.CreateSubKey(settings).Close();
			// false means no error if Lsa is already absent. Without Lsa, disabling is expected to
			// throw, but only after the user-level values are written.
			Registry.LocalMachine.DeleteSubKeyTree(lsa, false);

			Assert.ThrowsAny<Exception>(() => SCleanerController.CreateTask("formsuggest-off", null).StartTask());
			Assert.Equal("no", Registry.CurrentUser.OpenSubKey(main).GetValue("Use FormSuggest"));
			Assert.Equal("no", Registry.CurrentUser.OpenSubKey(main).GetValue("FormSuggest Passwords"));
			Assert.Equal("0", Registry.CurrentUser.OpenSubKey(settings).GetValue("Use FormSuggest"));

			Registry.LocalMachine.CreateSubKey(lsa).Close();
			try
			{
				// Disabling also stops Windows keeping domain credentials; enabling lets it again.
				SCleanerController.CreateTask("formsuggest-off", null).StartTask();
				Assert.Equal("1", Registry.LocalMachine.OpenSubKey(lsa).GetValue("DisableDomainCreds"));
				SCleanerController.CreateTask("formsuggest-on", null).StartTask();
				Assert.Equal("yes", Registry.CurrentUser.OpenSubKey(main).GetValue("Use FormSuggest"));
				Assert.Equal("1", Registry.CurrentUser.OpenSubKey(settings).GetValue("Use FormSuggest"));
				Assert.Equal("0", Registry.LocalMachine.OpenSubKey(lsa).GetValue("DisableDomainCreds"));
			}
			finally
			{
				Registry.LocalMachine.DeleteSubKeyTree(lsa);
			}
		}

		[Fact]
		public void MemoryCleaningReportsItsProgress()
		{
			// Output lines are split on '\n' with empty entries dropped, and each line must carry
			// the four figures that the CleanMemoryEvent handler prints.
			string[] lines = Run("memory").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

			Assert.True(lines.Length >= 2);
			Assert.All(lines, line => Assert.Matches(@"^total \d+ MB, free \d+ MB, optimized \d+ MB, cleaned \d+ MB", line));
			// GetSystemInfo fills Windows' SYSTEM_INFO: three pointer-sized fields beside 24 bytes.
			Assert.True(Marshal.SizeOf(typeof(CleanMemory.SYSTEM_INFO)) >= 24 + 3 * IntPtr.Size);
		}
	}
}
