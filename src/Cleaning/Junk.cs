/*
 * Deletes files under C:\ whose names end in .old or .tmp, raising one CleanEvent at the start and
 * letting FileSearch drive the walk.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace SCleaner.Cleaning
{
    public class Junk : CleanTaskFileSupport
    {
        public Junk(FileDeleter deleter) : base(deleter) { }

        protected override void DoTask()
        {
            CallCleanEvent(CleanTaskInfo.Junk);
            FileSearch.Files += new FileSearch.FilesFound(search_Files);
            FileSearch.Find("C:\\");
        }

        private bool search_Files(FileInfo[] files)
        {
            // Needs at least one character before the dot and matches case-insensitively, e.g.
            // a.TMP matches but .tmp and x.tmp.bak do not.
            String junkMask = @"^.+\.((old)|(tmp))$";

            foreach (FileInfo fi in files)
            {
                if (Regex.IsMatch(fi.Name, junkMask, RegexOptions.IgnoreCase))
                {
                    FileDeleter.DeleteFile(fi.FullName);
                }
            }

            return (IsRunning == false);
        }
    }
}
