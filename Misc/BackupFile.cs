using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Misc
{
    /// <summary>
    /// Keeps one backup copy (file + ".bak") of each registered parameter file and restores a
    /// damaged file from it at startup.
    /// </summary>
    public static class BackupFile
    {
        public enum CheckResult
        {
            OK,
            /// <summary>A damaged file was restored from its backup.</summary>
            Repair,
            /// <summary>A file and its backup are both damaged.</summary>
            Error
        }

        class Entry
        {
            public string Path;
            public Func<string, bool> IsFileOK;
        }

        static readonly List<Entry> entries = new List<Entry>();

        /// <summary>
        /// Registers a file, relative to the current directory.
        /// </summary>
        public static void Add(string fileName, Func<string, bool> isFileOK)
        {
            Add(1, fileName, isFileOK);
        }

        /// <summary>
        /// n is the number of backup copies; callers pass 1, which is what is kept.
        /// </summary>
        public static void Add(int n, string fileName, Func<string, bool> isFileOK)
        {
            lock (entries)
                entries.Add(new Entry { Path = Path.GetFullPath(fileName), IsFileOK = isFileOK });
        }

        /// <summary>
        /// For each file added since the last Check: a good file refreshes its backup; a damaged
        /// file is restored from a good backup (Repair), or stays damaged (Error). A missing file
        /// is left alone: its defaults are written later.
        /// </summary>
        public static CheckResult Check()
        {
            CheckResult result = CheckResult.OK;
            lock (entries)
            {
                foreach (Entry e in entries)
                {
                    string bak = e.Path + ".bak";
                    if (!File.Exists(e.Path))
                        continue;
                    if (e.IsFileOK(e.Path))
                    {
                        File.Copy(e.Path, bak, true);
                    }
                    else if (File.Exists(bak) && e.IsFileOK(bak))
                    {
                        File.Copy(bak, e.Path, true);
                        if (result == CheckResult.OK)
                            result = CheckResult.Repair;
                    }
                    else
                    {
                        result = CheckResult.Error;
                    }
                }
                entries.Clear();
            }
            return result;
        }

        public static bool xml_isFileOK(string path)
        {
            try
            {
                using (FileStream fs = File.OpenRead(path))
                    new XmlDocument().Load(fs);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A readable text file with some content and no NUL bytes (a write cut by power loss).
        /// </summary>
        public static bool csv_isFileOK(string path)
        {
            try
            {
                string text = File.ReadAllText(path);
                return text.Trim().Length > 0 && text.IndexOf('\0') < 0;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
