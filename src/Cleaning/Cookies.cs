/*
 * Clears cookies for several browsers in a fixed order, raising a CleanEvent before each. It
 * deletes every file found in the Internet Explorer cookie folder and Opera's two cookie files. It
 * also empties the Netscape/Mozilla text cookie files and the SQLite cookie store next to each
 * prefs.js, then deletes the Chrome cookie file. Deletions go through FileDeleter, so its
 * exception patterns apply; the Mozilla files are edited in place instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using System.Data.SQLite;

namespace SCleaner.Cleaning
{
    public class Cookies : CleanTaskFileSupport
    {
        public Cookies(FileDeleter deleter) : base(deleter) { }

        protected override void DoTask()
        {
            // The handler is added on each DoTask call and never removed.
            FileSearch.Files += new FileSearch.FilesFound(search_Files);

            // Get cookies from Internet Explorer
            CallCleanEvent(CleanTaskInfo.CookiesIE);
            FileSearch.Find(Environment.GetFolderPath(Environment.SpecialFolder.Cookies));

            // Get cookie from Opera
            CallCleanEvent(CleanTaskInfo.CookiesOpera);
            String operaDir = BrowserHelper.GetOperaDirectory();
            String operaCookieFile1 = Path.Combine(operaDir, "cookies4.dat");
            String operaCookieFile2 = Path.Combine(operaDir, "profile\\cookies4.dat");
            FileDeleter.DeleteFile(operaCookieFile1);
            FileDeleter.DeleteFile(operaCookieFile2);

            // Get cookies from Mozilla
            CallCleanEvent(CleanTaskInfo.CookiesMozilla);
            List<String> prefsFiles = BrowserHelper.GetNetscapeMozillaProfileFiles();
            foreach (String file in prefsFiles)
            {
                // A path without prefs.js is left unchanged by Replace and then skipped by the
                // Contains check; e.g. C:\p\prefs.js becomes C:\p\cookies.txt.
                String cookieFile1 = file.Replace("prefs.js", "cookies.txt");
                if(cookieFile1.Contains("cookies.txt"))
                    DeleteNetscapeOrMozillaCookies(cookieFile1);

                String cookieFile2 = file.Replace("prefs.js", "cookperm.txt");
                if(cookieFile2.Contains("cookperm.txt"))
                    DeleteNetscapeOrMozillaCookies(cookieFile2); 

                String cookieFile3 = file.Replace("prefs.js", "cookies.sqlite");
                if (File.Exists(cookieFile3))
                {
                    using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + cookieFile3))
                    using (SQLiteCommand command = new SQLiteCommand(connection))
                    {
                        connection.Open();
                        // Removes every row of moz_cookies and keeps the file; an open or SQL
                        // failure is not caught here and propagates out of DoTask.
                        command.CommandText = "DELETE FROM moz_cookies";
                        command.ExecuteNonQuery();
                        connection.Close();
                    }
                }
            }

            // Get cookies from Chrome
            CallCleanEvent(CleanTaskInfo.CookiesChrome);
            FileDeleter.DeleteFile(BrowserHelper.GetChromeCookieFile());
        }

        /// <summary>
        /// Keeps only the file's comment lines (the Netscape cookie file's header) and drops the
        /// cookie lines.
        /// </summary>
        private void DeleteNetscapeOrMozillaCookies(String cookieFile)
        {
            if (File.Exists(cookieFile) == false)
                return;

            List<String> currentLines = new List<String>();
            String[] lines = File.ReadAllLines(cookieFile);

            foreach (String str in lines)
            {
                if (str.StartsWith("#"))
                    currentLines.Add(str);
            }

            // Blank lines count as cookie lines and are dropped; a file with no '#' lines is left
            // empty.
            File.WriteAllLines(cookieFile, currentLines.ToArray());
        }

        private bool search_Files(FileInfo[] files)
        {
            foreach (FileInfo fi in files)
                FileDeleter.DeleteFile(fi.FullName);

            Application.DoEvents();

            // The value goes back to FileSearch: true once StopTask has cleared IsRunning.
            return (IsRunning == false);
        }
    }
}
