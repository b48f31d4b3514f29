using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Common.Utils
{
    /// <summary>
    /// Provides methods for reading, writing and parsing INI file content
    /// </summary>
    public class IniFile
    {
        /// <summary>
        /// Section of the ini file to work in
        /// </summary>
        public string Section { get; set; }

        /// <summary>
        /// Value returned from the Ini function if the value is not found
        /// </summary>
        private const string KEY_NOT_FOUND = "$__KEY_NOT_FOUND__$";

        /// <summary>
        /// Path of the ini file
        /// </summary>
        private readonly string _path;

        /// <summary>
        /// Regex-Pattern to parse a "weak" ini file that supports several Sections and special Keys with multiple Values
        /// </summary>
        private readonly string _iniParserPattern = @"
        ^(?:\[)                  # Section Start
            (?<Section>[^\]]*)   # Actual Section text into Section Group
         (?:\])                  # Section End then EOL/EOB
             (?:[\r\n]{0,2}|\Z)  # Match but don't capture the CRLF or EOB

         (?<KVPs>                # Begin working on the Key Value Pairs
           (?!\[)                # Stop if a [ is found
           (?<Key>[^=]*?)        # Any text before the =, matched few as possible
              (?:=)              # Anchor the = now but don't capture it
           (?<Value>[^=\[]*)     # Get everything that is not an =
           (?=^[^=]*?=|\Z|\[)    # Look Ahead, Capture but don't consume
         )+                      # Multiple values
        ";

        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        private static extern int GetPrivateProfileString(string lpSection, string lpKey, string lpDefault, StringBuilder lpReturnString, int nSize, string lpFileName);

        [DllImport("KERNEL32.DLL", EntryPoint = "WritePrivateProfileStringW", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        private static extern int WritePrivateProfileString(string lpSection, string lpKey, string lpValue, string lpFileName);

        /// <summary>
        /// INIFile Constructor.
        /// </summary>
        public IniFile(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Writes the specified String value into the Ini File
        /// </summary>
        /// <param name="key">Key to write</param>
        /// <param name="value">Value to Write</param>
        public void WriteValue(string key, string value)
        {
            WriteValue(Section, key, value);
        }

        /// <summary>
        /// Writes the specified String value into the Ini File
        /// </summary>
        /// <param name="section">Section to write into</param>
        /// <param name="key">Key to write</param>
        /// <param name="value">Value to Write</param>
        public void WriteValue(string section, string key, string value)
        {
            // Creates an empty UTF-16 file first so the profile API keeps writing Unicode; a file
            // it creates itself would be ANSI and lose non-Latin characters.
            if (!File.Exists(_path)) File.WriteAllText(_path, string.Empty, Encoding.Unicode);
            WritePrivateProfileString(section, key, value, _path);
        }

        /// <summary>
        /// Tries to read a value from the ini-file. Null is returned, if not found.
        /// </summary>
        public string TryReadValue(string key)
        {
            return TryReadValue(Section, key);
        }

        /// <summary>
        /// Tries to read a value from the ini-file. Null is returned, if not found.
        /// </summary>
        public string TryReadValue(string section, string key)
        {
            StringBuilder temp = new StringBuilder(255);
            // Values longer than 254 characters are cut off, because the buffer holds 255
            // characters including the terminator.
            GetPrivateProfileString(section, key, KEY_NOT_FOUND, temp, 255, _path);
            var retval = temp.ToString();
            // The sentinel default lets a missing key be told apart from a key whose value is
            // empty.
            return retval == KEY_NOT_FOUND ? null : retval;
        }

        /// <summary>
        /// Parses the whole file with the regex instead of the profile API so a key may appear
        /// several times in a section; each key maps to every value in file order.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<string>>> ParseSpecialIni()
        {
            string _content = File.ReadAllText(_path);

            // Multiline makes ^ match at each line start, which the lookahead needs to find the
            // next "key=" line; IgnorePatternWhitespace allows the commented layout of the
            // pattern.
            MatchCollection mcKVPs = Regex.Matches(_content, _iniParserPattern, RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);

            var sections = from Match m in mcKVPs
                           where mcKVPs != null
                           where mcKVPs.Count > 0
                           select new
                           {
                               // The Key and Value capture lists are filled in step, so index i in
                               // one always pairs with index i in the other.
                               Name = m.Groups["Section"].ToString(),
                               Pairs = (from cpt in m.Groups["KVPs"].Captures.Cast<Capture>() select cpt.ToString()),
                               Keys = m.Groups["Key"].Captures.Cast<Capture>().Select(cpt => cpt.ToString()).ToArray(),
                               Values = m.Groups["Value"].Captures.Cast<Capture>().Select(cpt => cpt.ToString()).ToArray(),
                           };

            var retDict = new Dictionary<string, Dictionary<string, List<string>>>();
            foreach (var section in sections)
            {
                var kvpDict = new Dictionary<string, List<string>>();
                // Add throws on a second section with the same name; sections are not merged.
                retDict.Add(section.Name, kvpDict);
                for (int i = 0; i < section.Keys.Length; i++)
                {
                    // Keys and values are trimmed because the Value group swallows the line break
                    // before the next key.
                    string key = section.Keys[i].Trim();
                    string value = section.Values[i].Trim();

                    if (!kvpDict.ContainsKey(key))
                    {
                        kvpDict.Add(key, new List<string>());
                    }
                    kvpDict[key].Add(value);
                }
            }

            return retDict;
        }
    }
}
