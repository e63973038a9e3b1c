/*
 * Event data for a file identified by its full path.
 */
using System;
using System.IO;

namespace JaltaRix.Helpers
{
    public class FileEventArgs : EventArgs
    {
        public string FullPath { get; set; }
        /// <summary>
        /// Computed from FullPath on every read, so C:\docs\a.txt gives a.txt.
        /// </summary>
        public string Name
        {
            get { return Path.GetFileName(FullPath); }
        }

        public FileEventArgs(string fullPath)
        {
            FullPath = fullPath;
        }
    }
}
