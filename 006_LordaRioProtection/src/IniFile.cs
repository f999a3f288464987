/*
 * Rewrites the whole INI file on every call to set one key, add a missing section or drop a
 * section. It reads all lines into a list, edits the list and writes it back as UTF-8. A missing
 * file starts as an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LordaRio.Protection
{
    /// <summary>
    /// The global INI file of the activation data: "[section]" headers and "key=value" lines.
    /// </summary>
    internal class IniFile
    {
        private readonly string _path;

        public IniFile(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Sets key in section, adding both as needed. A null key removes the whole section.
        /// </summary>
        public void IniWriteValue(string section, string key, string value)
        {
            var lines = new List<string>(File.Exists(_path) ? File.ReadAllLines(_path) : new string[0]);
            int start = lines.FindIndex(l => l.Trim().Equals("[" + section + "]", StringComparison.OrdinalIgnoreCase));
            int end = start;
            if (start >= 0)
            {
                // A section runs from its header to the line before the next line that starts with
                // "[" after leading blanks, or to the end of the file. Headers match
                // case-insensitively.
                while (end + 1 < lines.Count && !lines[end + 1].TrimStart().StartsWith("["))
                    end++;
            }

            if (key == null)
            {
                if (start >= 0)
                    lines.RemoveRange(start, end - start + 1);
            }
            else if (start < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
            }
            else
            {
                // Only the section's own lines are searched. A line matches on the text before its
                // first "=", so "Name = x" matches key "name", and the line is rewritten with the
                // casing of the given key.
                int found = lines.FindIndex(start + 1, end - start,
                    l => l.Split('=')[0].Trim().Equals(key, StringComparison.OrdinalIgnoreCase));
                if (found >= 0)
                    lines[found] = key + "=" + value;
                else
                    lines.Insert(end + 1, key + "=" + value);
            }
            File.WriteAllLines(_path, lines.ToArray(), Encoding.UTF8);
        }
    }
}
