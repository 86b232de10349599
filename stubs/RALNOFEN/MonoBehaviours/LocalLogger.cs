// Working replacement of the RALNOFEN tools library: a plain text log kept on this device in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using RALNOFEN.IO;

namespace RALNOFEN.MonoBehaviours.Core
{
    // Appends lines to <data folder>/<directory>/<name>_<yyyy-MM-dd>.log.
    public class LocalLogger
    {
        private readonly string directory;
        private readonly string name;

        public LocalLogger(string directory, string name)
        {
            this.directory = directory;
            this.name = name;
        }

        public string FilePath
        {
            get { return DataManagement.PathForDataFile(directory, $"{name}_{DateTime.Now:yyyy-MM-dd}.log", true); }
        }

        public void PushLine(string line)
        {
            File.AppendAllText(FilePath, line + Environment.NewLine);
        }

        public void PushLines(IEnumerable<string> lines)
        {
            File.AppendAllLines(FilePath, lines);
        }
    }
}
