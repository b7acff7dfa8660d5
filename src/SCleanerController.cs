using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SCleaner.Cleaning;

namespace SCleaner
{
	/// <summary>
	/// The program's start: the Wipe Files window for the files and folders given, or the memory
	/// cleaner, or the cleaning tasks named by their words.
	/// </summary>
	public static class SCleanerController
	{
		public static Language txt = new Language(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "language.txt"));

		private static readonly string[] TaskWords = { "cookies", "junk", "flash-off", "flash-on", "formsuggest-off", "formsuggest-on" };

		// What Ctrl+C stops: the running task or the memory cleaner.
		private static Action stopRunning;

		[STAThread]
		public static int Main(string[] args)
		{
			Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
			{
				e.Cancel = true;
				if (stopRunning != null)
					stopRunning();
			};

			if (args.Length == 1 && args[0] == "memory")
				return RunMemoryCleaner();
			if (args.Length > 0 && Array.TrueForAll(args, word => Array.IndexOf(TaskWords, word) >= 0))
				return RunTasks(args);
			if (!Array.TrueForAll(args, path => File.Exists(path) || Directory.Exists(path)))
			{
				Console.WriteLine("Usage: SCleaner.exe [file or folder ...] | memory | WORD ...");
				Console.WriteLine("Words: " + string.Join(", ", TaskWords));
				return 1;
			}

			Application.EnableVisualStyles();
			using (Eraser eraser = new Eraser())
			{
				foreach (string path in args)
				{
					if (Directory.Exists(path))
						eraser.AddFiles(path);
					else
						eraser.AddFile(path);
				}
				eraser.ShowDialog();
			}
			return 0;
		}

		/// <summary>
		/// The deleter that cookies and junk share, from the settings "Exceptions" (wildcards
		/// separated by ';') and "WipeFiles" (1: overwrite each file before deleting it).
		/// </summary>
		private static FileDeleter CreateDeleter()
		{
			string[] exceptions = AppSettingsManager.GetValueString("Exceptions", "")
				.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			if (AppSettingsManager.GetValueInt32("WipeFiles", 0) == 1)
				return new FileDeleter(new RandomOverwrite(), exceptions);
			return new FileDeleter(exceptions);
		}

		/// <summary>
		/// The task a word names, or null for an unknown word.
		/// </summary>
		public static CleanTask CreateTask(string word, FileDeleter deleter)
		{
			switch (word)
			{
				case "cookies": return new Cookies(deleter);
				case "junk": return new Junk(deleter);
				case "flash-off": return new DisableFlash();
				case "flash-on": return new EnableFlash();
				case "formsuggest-off": return new DisableFormSuggest();
				case "formsuggest-on": return new EnableFormSuggest();
				default: return null;
			}
		}

		private static int RunTasks(string[] words)
		{
			FileDeleter deleter = CreateDeleter();
			deleter.FileDeleting += delegate(string filename) { Console.WriteLine("  " + filename); };
			int failed = 0;
			foreach (string word in words)
			{
				CleanTask task = CreateTask(word, deleter);
				task.CleanEvent += delegate(CleanTaskInfo info) { Console.WriteLine(info); };
				stopRunning = task.StopTask;
				try
				{
					task.StartTask();
				}
				catch (Exception ex)
				{
					Console.WriteLine(word + ": " + ex.Message);
					failed++;
				}
			}
			stopRunning = null;
			return failed == 0 ? 0 : 1;
		}

		private static int RunMemoryCleaner()
		{
			CleanMemory memory = new CleanMemory();
			memory.CleanMemoryEvent += delegate(int total, int free, int optimized, int cleaned)
			{
				Console.WriteLine("total {0} MB, free {1} MB, optimized {2} MB, cleaned {3} MB", total, free, optimized, cleaned);
			};
			stopRunning = memory.Stop;
			using (NotifyIcon notifyIcon = new NotifyIcon())
			{
				notifyIcon.Icon = SystemIcons.Application;
				notifyIcon.Text = txt.s(0);
				notifyIcon.Visible = true;
				memory.OptimizeAndCleanMemory(notifyIcon);
				notifyIcon.Visible = false;
			}
			stopRunning = null;
			return 0;
		}
	}
}
