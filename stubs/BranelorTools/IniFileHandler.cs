// Replacement for the outside library Branelor.Tools: IniFileHandler reads an ini file
// ([Section] headers, key=value lines, ';' or '#' comments). Only the members the project calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace Branelor.Tools
{
    public class IniFileHandler
    {
        private readonly Dictionary<string, Dictionary<string, string>> sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public IniFileHandler(string fileName)
        {
            Dictionary<string, string> section = null;
            foreach (string rawLine in File.ReadAllLines(fileName))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                    continue;

                if (line[0] == '[' && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (!sections.TryGetValue(name, out section))
                    {
                        section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        sections[name] = section;
                    }
                    continue;
                }

                int equals = line.IndexOf('=');
                if (section != null && equals > 0)
                {
                    section[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
        }

        public bool HasSection(string section)
        {
            return sections.ContainsKey(section);
        }

        public string GetString(string section, string key, string defaultValue)
        {
            Dictionary<string, string> values;
            string value;
            if (sections.TryGetValue(section, out values) && values.TryGetValue(key, out value))
                return value;
            return defaultValue;
        }
    }
}
