/*
 * Builds the paths of browser data under the user's application-data folders. Opera's folder and
 * Chrome's default-profile cookie file are fixed paths joined onto a special folder. The Mozilla
 * and Netscape prefs.js files are found by walking each browser's folder, subfolders included,
 * with FileSearch.DirectFind.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SCleaner.Cleaning
{
    /// <summary>
    /// Where the browsers keep their profiles and cookie files.
    /// </summary>
    public static class BrowserHelper
    {
        /// <summary>
        /// Queried on every use rather than cached.
        /// </summary>
        private static string AppData
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); }
        }

        public static string GetOperaDirectory()
        {
            return Path.Combine(AppData, "Opera", "Opera");
        }

        /// <summary>
        /// Every prefs.js in the Mozilla and Netscape profiles under application data.
        /// </summary>
        public static List<string> GetNetscapeMozillaProfileFiles()
        {
            List<string> prefsFiles = new List<string>();
            foreach (string browser in new string[] { "Mozilla", "Netscape" })
            {
                foreach (FileInfo file in FileSearch.DirectFind(Path.Combine(AppData, browser)))
                {
                    // The lower-cased comparison also matches PREFS.JS. A missing browser folder
                    // adds nothing, because the walk skips it.
                    if (file.Name.ToLower() == "prefs.js")
                        prefsFiles.Add(file.FullName);
                }
            }
            return prefsFiles;
        }

        public static string GetChromeCookieFile()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Google", "Chrome", "User Data", "Default", "Cookies");
        }
    }
}
