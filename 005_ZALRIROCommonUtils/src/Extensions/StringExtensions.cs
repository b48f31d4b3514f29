using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ZALRIRO.Common.Utils.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Removes all non numerical characters from string, except for the dash (-).
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string RemoveAllButNumbersAndDash(this string str)
        {
            // Throws on null input. Returns an empty string when nothing matches.
            return new string(Array.FindAll(str.ToCharArray(), (c => (char.IsDigit(c) || c == '-'))));
        }

        /// <summary>
        /// String.Format wrapper (shortens the code a little bit).
        /// </summary>
        /// <param name="str"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static string FormatEx(this string str, params object[] args)
        {
            return string.Format(str, args);
        }

        /// <summary>
        /// Tries to remove whitespace and check if string is empty.
        /// If string is considered empty, return the fallback value.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="fallbackValue"></param>
        /// <returns></returns>
        public static string WithFallbackValue(this string str, string fallbackValue)
        {
            if (string.IsNullOrWhiteSpace(str))
                return fallbackValue;
            return str;
        }

        /// <summary>
        /// Finds out if string contains newline characters (multiple lines or more).
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsMultiline(this string str)
        {
            if (str == null)
                throw new ArgumentNullException(nameof(str));
            // Only "\n" counts as a line break; a lone "\r" does not.
            return str.Contains("\n");
        }

        /// <summary>
        /// Split string with wrapped trim on all parts.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
        public static string[] SplitAsTrimmed(this string str, params char[] separator)
        {
            return SplitAsTrimmed(str, separator, StringSplitOptions.None);
        }

        /// <summary>
        /// Split string with wrapped trim on all parts.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="separator"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static string[] SplitAsTrimmed(this string str, char[] separator, StringSplitOptions options)
        {
            var res = new List<string>();

            // Trimming happens after the split, so RemoveEmptyEntries still keeps parts that are
            // whitespace only and become empty after trim.
            foreach (var item in str.Split(separator, options))
            {
                res.Add(item.Trim());
            }

            return res.ToArray();
        }

        /// <summary>
        /// Returns a truncated version of the string.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="maxLength"></param>
        /// <returns></returns>
        public static string Truncate(this string str, int maxLength)
        {
            // A negative maxLength throws; a null string throws.
            return str.Substring(0, Math.Min(str.Length, maxLength));
        }

        /// <summary>
        /// Creates a unique string that is not in the list, by adding an incrementing number after it.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="list"></param>
        /// <param name="strAlwaysExistsInList">True if the input string is guaranteed to be in the list. False will directly check existance.</param>
        /// <returns></returns>
        public static string MakeUnique(this string str, IEnumerable<string> list, bool strAlwaysExistsInList = true)
        {
            if (list == null)
                list = new string[0];

            // With the default true the input is assumed taken, so numbering starts immediately at
            // "_2", for example "name" gives "name_2".
            if (!strAlwaysExistsInList && !list.Contains(str))
            {
                return str;
            }

            // Suffixes start at 2 and climb until a free name is found; each try scans the whole
            // list.
            int i = 2;
            while (true)
            {
                string name = string.Format("{0}_{1}", str, i);

                if (!list.Contains(name))
                    return name;

                i++;
            }
        }

        /// <summary>
        /// Replaces any invalid file name characters with underscores.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="extraInvalids"></param>
        /// <returns></returns>
        public static string GetSafeFilename(this string filename, params char[] extraInvalids)
        {
            var allInvalids = Path.GetInvalidFileNameChars().ToList();
            allInvalids.AddRange(extraInvalids);

            // Runs of invalid characters collapse into one underscore, and leading or trailing
            // invalid characters vanish: "a<>b" gives "a_b". Trailing dots are stripped.
            return string.Join("_", filename.Split(allInvalids.ToArray(), StringSplitOptions.RemoveEmptyEntries)).TrimEnd(new char[] { '.' });
        }

        /// <summary>
        /// Finds the Damerau-Levenshtein distance from one string to another.
        /// Low value means close match.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="targetStr">Destination String</param>
        /// <returns>Damerau-Levenshtein Distance from one string to another.</returns>
        public static int DamerauLevenshteinDistanceTo(this string str, string targetStr)
        {
            // An empty or null side gives the other side's length, for example null to "abc" is 3.
            if (string.IsNullOrEmpty(str))
            {
                if (!string.IsNullOrEmpty(targetStr))
                    return targetStr.Length;
                else
                    return 0;
            }

            if (string.IsNullOrEmpty(targetStr))
            {
                if (!string.IsNullOrEmpty(str))
                    return str.Length;
                else
                    return 0;
            }

            int n = str.Length; //length of s
            int m = targetStr.Length; //length of t
            int[,] d = new int[n + 1, m + 1]; // matrix
            int cost; // cost

            // Step 1
            for (int i = 0; i <= d.GetUpperBound(0); i++)
            {
                d[i, 0] = i;
            }
            for (int j = 0; j <= d.GetUpperBound(1); j++)
            {
                d[0, j] = j;
            }

            // Step 2
            for (int i = 1; i <= d.GetUpperBound(0); i++)
            {
                for (int j = 1; j <= d.GetUpperBound(1); j++)
                {
                    // Step 3
                    if (str[i - 1] == targetStr[j - 1])
                        cost = 0;
                    else
                        cost = 1;

                    // Step 4
                    //Find minimum.
                    int deletion = d[i - 1, j] + 1;
                    int insertion = d[i, j - 1] + 1;
                    int substitution = d[i - 1, j - 1] + cost;

                    d[i, j] = Math.Min(deletion, Math.Min(insertion, substitution));

                    // Adjacent transposition counts as one edit: "ab" to "ba" is 1, not 2.
                    if (i > 1 && j > 1 && str[i - 1] == targetStr[j - 2] && str[i - 2] == targetStr[j - 1])
                        d[i, j] = Math.Min(d[i, j], d[i - 2, j - 2] + cost);
                }
            }

            return d[d.GetUpperBound(0), d.GetUpperBound(1)];
        }

        /// <summary>
        /// Implements the Boyer Moore Horspool algorithm for pattern matching.
        /// </summary>
        /// <param name="pattern"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public static int BoyerMooreHorspoolSimpleSearch(this string pattern, string text)
        {
            // Despite the name this is a plain right-to-left compare shifting by one each time. No
            // match returns -1.
            int patternLen = pattern.Length;
            int textLen = text.Length;
            int pattPos = 0;

            while (pattPos + patternLen <= textLen)
            {
                int j = patternLen - 1;
                while (text[pattPos + j] == pattern[j])
                {
                    j--;
                    if (j < 0)
                    {
                        //found it!
                        return pattPos;
                    }
                }

                //next starting position...
                pattPos++;
            }
            return -1; //not found
        }

        /// <summary>
        /// Capitalizes the first character of the string.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string FirstLetterToUpper(this string str)
        {
            if (str == null)
                return null;

            // Other characters are kept as they are; a single character is uppercased using the
            // current culture.
            if (str.Length > 1)
                return char.ToUpper(str[0]) + str.Substring(1);

            return str.ToUpper();
        }

        /// <summary>
        /// Wrapper class for String Builder, to automatically add comma/punctuation with next/first 
        /// variable given.
        /// </summary>
        /// <typeparam name="TObj"></typeparam>
        /// <param name="sb"></param>
        /// <param name="obj"></param>
        /// <param name="first"></param>
        /// <param name="isValid">Do we want to add this item.</param>
        /// <param name="appendFormat"></param>
        /// <param name="getTextParameters"></param>
        public static void AppendFormatWithCommas<TObj>(this StringBuilder sb, TObj obj, ref bool first, Func<TObj, bool> isValid = null, string appendFormat = "{0}", params Func<TObj, string>[] getTextParameters)
        {
            // first is set false only when an item is actually appended, so skipped items never
            // produce a leading comma.
            if (isValid == null || isValid(obj))
            {
                if (!first)
                    sb.Append(", "); //after first, punctuate after each one
                List<object> l = new List<object>();

                foreach (var func in getTextParameters)
                {
                    l.Add(func(obj));
                }

                sb.AppendFormat(appendFormat, l.ToArray());

                first = false;
            }
        }

        /// <summary>
        /// Replaces the first occurence only.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="search"></param>
        /// <param name="replace"></param>
        /// <returns></returns>
        public static string ReplaceFirst(this string text, string search, string replace)
        {
            int pos = text.IndexOf(search);
            if (pos < 0)
            {
                return text;
            }
            // IndexOf here is culture-sensitive; an empty search matches at 0 and prepends
            // replace.
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }

        /// <summary>
        /// Creates a sentence out of multiple string parameters. Doesnt apply any leading/trailing spaces.
        /// </summary>
        /// <param name="parts"></param>
        /// <returns></returns>
        public static string CreateSentence(params string[] parts)
        {
            var sb = new StringBuilder();

            // Throws when no parts are given. Parts are joined by single spaces with only the
            // first capitalized, for example "Hello","World" gives "Hello world".
            string first = parts[0];

            sb.Append(first.ModifyFirstLetter(c => char.ToUpper(c)));

            for (int i = 1; i < parts.Length; i++)
            {
                sb.Append(' ');
                sb.Append(parts[i].ModifyFirstLetter(c => char.ToLower(c)));
            }

            return sb.ToString();
        }

        public static string ModifyFirstLetter(this string text, Func<char, char> modifyFirstLetter)
        {
            var sb = new StringBuilder();

            // Null or empty input returns an empty string, not null.
            if (text?.Length > 0)
            {
                sb.Append(modifyFirstLetter(text[0]));

                if (text.Length > 1)
                {
                    sb.Append(text, 1, text.Length - 1);
                }
            }

            return sb.ToString();
        }
    }
}
