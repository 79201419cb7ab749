using System.Collections.Generic;
using System.IO;

namespace Welveno.Preferences
{
    /// <summary>
    /// Reads and writes "key=value" lines under "[section]" headers; lines it does not change are
    /// kept as they are.
    /// </summary>
    public class IniFile
    {
        private string path;

        public IniFile(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// A missing file, section or key reads as "".
        /// </summary>
        public string readValue(string section, string key)
        {
            if (!File.Exists(path))
                return "";

            string current = null;
            foreach (string line in File.ReadAllLines(path))
            {
                string trimmed = line.Trim();
                int eq = trimmed.IndexOf('=');
                if (trimmed.StartsWith("[") && trimmed.EndsWith("]"))
                    current = trimmed.Substring(1, trimmed.Length - 2);
                else if (current == section && eq > 0 && trimmed.Substring(0, eq).Trim() == key)
                    return trimmed.Substring(eq + 1).Trim();
            }
            return "";
        }

        /// <summary>
        /// Replaces the key's line, or adds it at the end of its section (the section is added
        /// when missing). A null value is written as "".
        /// </summary>
        public void writeValue(string section, string key, string value)
        {
            List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
            string entry = key + "=" + (value == null ? "" : value);
            string current = null;
            int insertAt = -1;

            for (int i = 0; i < lines.Count; i++)
            {
                string trimmed = lines[i].Trim();
                int eq = trimmed.IndexOf('=');
                if (trimmed.StartsWith("[") && trimmed.EndsWith("]"))
                {
                    current = trimmed.Substring(1, trimmed.Length - 2);
                    if (current == section)
                        insertAt = i + 1;
                }
                else if (current == section && eq > 0 && trimmed.Substring(0, eq).Trim() == key)
                {
                    lines[i] = entry;
                    File.WriteAllLines(path, lines.ToArray());
                    return;
                }
                else if (current == section && trimmed.Length > 0)
                {
                    insertAt = i + 1;
                }
            }

            if (insertAt < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(entry);
            }
            else
            {
                lines.Insert(insertAt, entry);
            }
            File.WriteAllLines(path, lines.ToArray());
        }
    }
}
