/*
 * Base for tasks that find and delete files, pairing a FileDeleter, which applies the exception
 * patterns, with a FileSearch; the one-argument constructor creates its own FileSearch.
 */
using System.Data.SQLite;
using Microsoft.Win32;
using System.Windows.Forms;

namespace SCleaner.Cleaning
{
    public abstract class CleanTaskFileSupport : CleanTask
    {
        public CleanTaskFileSupport(FileDeleter deleter)
        {
            FileDeleter = deleter;
            FileSearch = new FileSearch();
        }

        public CleanTaskFileSupport(FileDeleter deleter, FileSearch fileSearch)
        {
            FileDeleter = deleter;
            FileSearch = fileSearch;
        }

        public FileSearch FileSearch { get; protected set; }
        public FileDeleter FileDeleter { get; protected set; }
    }
}
