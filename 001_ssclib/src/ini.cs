/*
 * A settings file of plain [section] and key=value lines in UTF-8. The constructor reads the file
 * (and throws when it cannot), GetSetting returns "" for a missing key, AddSetting adds or
 * overwrites a key, and SaveSettings writes every section back to the same file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ssclib
{
    /// <summary>
    /// Section names and keys are both compared with OrdinalIgnoreCase, so "[Main]" and "[main]"
    /// are one section and "Port" and "port" are one key.
    /// </summary>
    public class ini
    {
        private readonly string FileName;
        private readonly Dictionary<string, Dictionary<string, string>> Sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public ini(string AFileName)
        {
            FileName = AFileName;
            // Stays null until the first header is read, so key=value lines above any "[section]"
            // line are dropped.
            Dictionary<string, string> section = null;
            foreach (string rawLine in File.ReadAllLines(AFileName, Encoding.UTF8))
            {
                string line = rawLine.Trim();
                // A header needs both brackets after trimming. GetSection returns the existing
                // dictionary for a name already seen, so a section that appears twice in the file
                // is merged into one.
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = GetSection(line.Substring(1, line.Length - 2).Trim());
                    continue;
                }
                // The line is split at the first '=' only, so "path=a=b" gives key "path" and
                // value "a=b". pos > 0 drops lines with no '=' and lines with an empty key such as
                // "=x". A key that repeats overwrites the earlier value.
                int pos = line.IndexOf('=');
                if (section != null && pos > 0)
                    section[line.Substring(0, pos).Trim()] = line.Substring(pos + 1).Trim();
            }
        }

        private Dictionary<string, string> GetSection(string ASection)
        {
            if (!Sections.TryGetValue(ASection, out Dictionary<string, string> section))
            {
                section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                Sections.Add(ASection, section);
            }
            return section;
        }

        public string GetSetting(string ASection, string AKey)
        {
            if (Sections.TryGetValue(ASection, out Dictionary<string, string> section) && section.TryGetValue(AKey, out string value))
                return value;
            return "";
        }

        public void AddSetting(string ASection, string AKey, string AValue)
        {
            GetSection(ASection)[AKey] = AValue;
        }

        public void SaveSettings()
        {
            StringBuilder text = new StringBuilder();
            // Sections and keys are written in the dictionaries' enumeration order. Lines that the
            // constructor dropped are not written back. An overwritten key keeps the spelling it
            // was first stored with, because the dictionary indexer keeps the existing key.
            foreach (KeyValuePair<string, Dictionary<string, string>> section in Sections)
            {
                text.AppendLine("[" + section.Key + "]");
                foreach (KeyValuePair<string, string> setting in section.Value)
                    text.AppendLine(setting.Key + "=" + setting.Value);
            }
            // The whole file is replaced. With the Encoding.UTF8 instance, WriteAllText starts the
            // file with a byte order mark.
            File.WriteAllText(FileName, text.ToString(), Encoding.UTF8);
        }
    }
}
