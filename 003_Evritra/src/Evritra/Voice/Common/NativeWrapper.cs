/*
 * A managed version of the Win32 INI profile calls. The file is parsed line by line: a line
 * starting with '[' opens a section, and a "key=value" line belongs to the last section opened.
 * Section and key names are matched without regard to case. Reads and writes take one shared lock,
 * which orders them only within this process. A write reads the whole file, edits the list of
 * lines and writes it all back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// The system calls the assistant's processes share: INI profile files and the network state.
    /// </summary>
    public static partial class NativeWrapper
    {
        /// <summary>
        /// There is one lock for every profile file, so access to different files is serialized
        /// too.
        /// </summary>
        private static readonly object _profileLock = new object();

        #region INI profile
        /// <summary>
        /// Copies the value of key in section into retVal, else def; returns the length copied.
        /// At most size - 1 characters are copied.
        /// </summary>
        public static int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath)
        {
            // A missing key with a null def gives an empty string.
            string value = ReadProfile(section, key, filePath) ?? def ?? string.Empty;
            if (value.Length > size - 1)
            {
                // With size 5, "abcdefg" becomes "abcd" and the method returns 4. A size of 0 or
                // less gives "".
                value = value.Substring(0, Math.Max(0, size - 1));
            }
            retVal.Clear().Append(value);
            return value.Length;
        }

        /// <summary>
        /// Writes key=val into section, adding both where missing; a null val removes the key.
        /// </summary>
        public static bool WritePrivateProfileString(string section, string key, string val, string filePath)
        {
            try
            {
                lock (_profileLock)
                {
                    List<string> lines = File.Exists(filePath) ? File.ReadAllLines(filePath).ToList() : new List<string>();
                    // If a section header appears twice, only the first one is edited.
                    int start = lines.FindIndex(l => IsSection(l, section));
                    if (start < 0)
                    {
                        if (val == null)
                        {
                            // Removing a key from a section that does not exist leaves the file
                            // untouched.
                            return true;
                        }
                        lines.Add("[" + section + "]");
                        start = lines.Count - 1;
                    }
                    // The section ends at the next header line or at the end of the file. For
                    // ["[a]","x=1","[b]"] and section a, start is 0 and end is 2, so only index 1
                    // is searched for the key.
                    int end = lines.FindIndex(start + 1, l => l.TrimStart().StartsWith("["));
                    end = end < 0 ? lines.Count : end;
                    int at = lines.FindIndex(start + 1, end - start - 1, l => IsKey(l, key));
                    if (at >= 0)
                    {
                        if (val == null) lines.RemoveAt(at); else lines[at] = key + "=" + val;
                    }
                    else if (val != null)
                    {
                        // A new key is inserted just before the next header, so it stays inside
                        // its section.
                        lines.Insert(end, key + "=" + val);
                    }
                    // The file is rewritten even when a key to remove was not found.
                    File.WriteAllLines(filePath, lines);
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(nameof(NativeWrapper), nameof(WritePrivateProfileString), "Failed for {0}", e.Message);
                return false;
            }
        }

        private static string ReadProfile(string section, string key, string filePath)
        {
            lock (_profileLock)
            {
                if (!File.Exists(filePath))
                {
                    return null;
                }
                bool inSection = false;
                foreach (string line in File.ReadAllLines(filePath))
                {
                    // Any header, matching or not, ends the current section, so keys are read only
                    // from the wanted section.
                    if (line.TrimStart().StartsWith("["))
                    {
                        inSection = IsSection(line, section);
                    }
                    else if (inSection && IsKey(line, key))
                    {
                        // The value is everything after the first '=' with spaces trimmed. The
                        // first matching key in the section wins.
                        return line.Substring(line.IndexOf('=') + 1).Trim();
                    }
                }
                return null;
            }
        }

        private static bool IsSection(string line, string section)
        {
            // The header is trimmed before the comparison, but spaces inside the brackets still
            // count.
            return string.Equals(line.Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsKey(string line, string key)
        {
            int eq = line.IndexOf('=');
            // A line with no '=' or starting with '=' never counts as a key.
            return eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        /// <summary>
        /// True while any network interface is up; description is left as it is.
        /// </summary>
        public static bool InternetGetConnectedState(ref int description, int reservedValue)
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
