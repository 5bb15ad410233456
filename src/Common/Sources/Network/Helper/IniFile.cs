/*
 * Looks up one key's value in an INI-style text file, rereading the whole file on every Read call.
 * It tracks the latest [section] header and returns the trimmed text after the first '=' on the
 * first line in the matching section; section and key compare ignoring case.
 */
using System;
using System.IO;

namespace Helper
    {
    internal class IniFile
        {
        string Path;

        public IniFile(string iniPath)
            {
            Path = iniPath;
            }

        public string Read(string key, string section)
            {
            string currentSection = null;
            foreach (string fileLine in File.ReadAllLines(Path))
                {
                string line = fileLine.Trim();
                int equals = line.IndexOf('=');
                // The header check runs first, so a bracketed line is never read as a key. A line
                // starting with '=' fails equals > 0 and is skipped. Lines before any header match
                // only a null section.
                if (line.StartsWith("[") && line.EndsWith("]"))
                    currentSection = line.Substring(1, line.Length - 2).Trim();
                else
                if (equals > 0 && string.Equals(currentSection, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(equals + 1).Trim();
                }

            // A missing key and a key with an empty value both give "".
            return "";
            }
        }
    }
