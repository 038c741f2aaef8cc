using System;
using System.Collections.Generic;
using System.IO;

namespace FastBoot
{
    /// <summary>
    /// Reads and writes the keys of an INI file as Windows does: section and key names match
    /// without regard to case, and a missing file, section or key reads as "".
    /// </summary>
    public class INIFile
    {
        private string path;

        public INIFile(string INIPath)
        {
            path = INIPath;
        }

        /// <summary>
        /// Replaces the key's value in place, or adds the key at the end of its section, or the
        /// section at the end of the file. The file is created when missing; other lines stay.
        /// </summary>
        public void Write(string Section, string Key, string Value)
        {
            List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
            int iSectionEnd;
            int iKeyLine = Find(lines, Section, Key, out iSectionEnd);
            string sEntry = Key + "=" + Value;
            if (iKeyLine >= 0)
                lines[iKeyLine] = sEntry;
            else if (iSectionEnd >= 0)
                lines.Insert(iSectionEnd, sEntry);
            else
            {
                lines.Add("[" + Section + "]");
                lines.Add(sEntry);
            }
            File.WriteAllLines(path, lines);
        }

        public string Read(string Section, string Key)
        {
            if (!File.Exists(path))
                return "";
            string[] lines = File.ReadAllLines(path);
            int iSectionEnd;
            int iKeyLine = Find(lines, Section, Key, out iSectionEnd);
            if (iKeyLine < 0)
                return "";
            return lines[iKeyLine].Substring(lines[iKeyLine].IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// Gives the index of the key's line, or -1. iSectionEnd is the index after the section's
        /// last entry, or -1 when the section is missing.
        /// </summary>
        private static int Find(IList<string> lines, string Section, string Key, out int iSectionEnd)
        {
            iSectionEnd = -1;
            bool bInSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("["))
                {
                    int iClose = line.IndexOf(']');
                    bInSection = iClose > 0 && string.Equals(line.Substring(1, iClose - 1).Trim(), Section, StringComparison.OrdinalIgnoreCase);
                    if (bInSection)
                        iSectionEnd = i + 1;
                }
                else if (bInSection && line != "" && !line.StartsWith(";"))
                {
                    iSectionEnd = i + 1;
                    int iEqual = line.IndexOf('=');
                    if (iEqual > 0 && string.Equals(line.Substring(0, iEqual).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                        return i;
                }
            }
            return -1;
        }
    }
}
