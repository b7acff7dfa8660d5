/*
 * Deletes single files for the cleaning tasks, skipping any path that matches an exception
 * pattern. Patterns are shell wildcards turned into anchored, case-insensitive regular expressions
 * when the deleter is built. Files are overwritten by WipeFileBase first when one is set,
 * index.dat files always get a separate wipe, and every failure is swallowed.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace SCleaner.Cleaning
{
    public class FileDeleter
    {
        public delegate void FileDeletingEvent(string filename);
        public event FileDeletingEvent FileDeleting;

        public WipeFileBase WipeFileBase { get; set; }
        public string[] Exceptions { get; set; }

        /// <summary>
        /// exceptions must not be null; an empty array excludes nothing.
        /// </summary>
        public FileDeleter(string[] exceptions)
        {
            Exceptions = new string[exceptions.Length];
            for(int i = 0; i < exceptions.Length; i++)
                Exceptions[i] = WildcardToRegex(exceptions[i]);
        }

        public FileDeleter(WipeFileBase wipe, string[] exceptions)
        {
            WipeFileBase = wipe;
            Exceptions = new string[exceptions.Length];
            for (int i = 0; i < exceptions.Length; i++)
                Exceptions[i] = WildcardToRegex(exceptions[i]);
        }

        /// <summary>
        /// E.g. *.log escapes to \*\.log, becomes .*\.log and ends as ^.*\.log\z; the anchors mean
        /// it must match the whole path passed in, so a pattern without a leading * has to spell
        /// out the full path.
        /// </summary>
        private string WildcardToRegex(string pattern)
        {
            pattern = Regex.Escape(pattern);
            pattern = pattern.Replace(@"\*", ".*");
            pattern = pattern.Replace(@"\?", ".");
            pattern = "^" + pattern + @"\z";
            return pattern;
        }

        public Boolean CheckForException(String toCheck)
        {
            int i = 0;
            while(i < Exceptions.Length)
            {
                try
                {
                    // An entry that is not a valid expression, possible when Exceptions is
                    // assigned directly, is skipped rather than ending the check.
                    if (Regex.IsMatch(toCheck, Exceptions[i], RegexOptions.IgnoreCase))
                        return true;
                }
                catch
                {
                    // Do nothing...
                }
                i++;
            }

            return false;
        }

        public void DeleteFile(String filename)
        {
            try
            {
                if (File.Exists(filename) == false)
                    return;

                if (CheckForException(filename))
                    return;

                // Raised once the checks have passed, so only files about to be deleted are
                // announced.
                if (FileDeleting != null)
                    FileDeleting(filename);

                // if index.dat, then just delete is cause ntuser.dat will remount it
                if (Path.GetFileName(filename).ToLower() == "index.dat")
                {
                    DeleteIndexDat(filename);
                    return;
                }

                // The index.dat branch above returns first, so those files get the Gutmann wipe
                // even when WipeFileBase is null, and never the configured one.
                if (WipeFileBase != null)
                    WipeFileBase.WipeFile(filename);

                File.Delete(filename);
            }
            catch
            {
                // Do nothing...
            }
        }

        private void DeleteIndexDat(String filename)
        {
            try
            {
                Gutmann wiper = new Gutmann();
                // OpenOrCreate creates an empty file if it vanished since the check; the stream is
                // closed after the wipe, before the delete.
                FileStream fileStream = File.Open(filename, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
                wiper.WipeFile(fileStream);
                fileStream.Close();
                File.Delete(filename);
            }
            catch
            {
            }
        }
    }
}
