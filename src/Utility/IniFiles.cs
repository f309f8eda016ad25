/*
 * Reads and rewrites the instrument's ini file as a list of lines. A section starts at its
 * bracketed header and ends at the next line that starts with '['. A key is a line whose text
 * before its first '=' matches. Every call rereads the file, and every write puts all lines back,
 * so each read sees the earlier writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Utility {
    /// <summary>The instrument's ini file at ApplicationSettings.iniPathInstrument, read and written in
    /// managed code. Section and key names match without regard to case.</summary>
    public static class IniFiles {
        public static string ReadInstrumentIni(string section, string key) {
            List<string> lines = ReadLines();
            int start = FindSection(lines, section);
            int found = start < 0 ? -1 : FindKey(lines, start, SectionEnd(lines, start), key);
            // The value is everything after the first '=', trimmed, so "Offset = 50" gives "50". A
            // missing file, section or key gives null.
            return found < 0 ? null : lines[found].Substring(lines[found].IndexOf('=') + 1).Trim();
        }

        /// <summary>Sets the key in the section, adding either where absent. A null key removes the
        /// whole section.</summary>
        public static void WriteInstrumentIni(string section, string key, string value) {
            List<string> lines = ReadLines();
            int start = FindSection(lines, section);
            if (key == null) {
                if (start >= 0) {
                    // Removes the header and every line up to the next header. A section that
                    // isn't there changes nothing, but the file is still rewritten.
                    lines.RemoveRange(start, SectionEnd(lines, start) - start);
                }
            } else {
                if (start < 0) {
                    lines.Add("[" + section + "]");
                    start = lines.Count - 1;
                }
                int end = SectionEnd(lines, start);
                int found = FindKey(lines, start, end, key);
                if (found >= 0) {
                    lines[found] = key + "=" + value;
                } else {
                    // A new key goes after the section's last line, which may be a blank or stray
                    // line before the next header. For a section just added at the end, that is
                    // right after its header.
                    lines.Insert(end, key + "=" + value);
                }
            }
            File.WriteAllLines(ApplicationSettings.iniPathInstrument, lines);
        }

        private static List<string> ReadLines() {
            string path = ApplicationSettings.iniPathInstrument;
            return File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
        }

        private static bool IsSection(string line) {
            return line.Trim().StartsWith("[");
        }

        private static int FindSection(List<string> lines, string section) {
            // Only the first matching header counts, so a duplicate section later in the file is
            // neither read nor changed.
            return lines.FindIndex(line => string.Equals(line.Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase));
        }

        private static int SectionEnd(List<string> lines, int start) {
            int end = start + 1;
            while (end < lines.Count && !IsSection(lines[end])) {
                end++;
            }
            return end;
        }

        private static int FindKey(List<string> lines, int start, int end, string key) {
            for (int i = start + 1; i < end; i++) {
                int equals = lines[i].IndexOf('=');
                // equals > 0 skips lines with no '=' or with '=' first. The first matching key in
                // the section wins.
                if (equals > 0 && string.Equals(lines[i].Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase)) {
                    return i;
                }
            }
            return -1;
        }
    }
}
