/*
 * Converts between integer sequences and separator-joined path strings, so [1, 2, 10] becomes
 * "1.2.10" and back.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZALRIRO.Common.Utils
{
    public static class IntegerPath
    {
        public static string ToString(IEnumerable<int> integers, char separator = '.')
        {
            return string.Join(separator.ToString(), integers);
        }

        public static IList<int> ToIntegers(string path, char separator = '.')
        {
            // Empty segments are dropped, so "1..2" gives [1, 2]; a non-numeric segment makes
            // int.Parse throw FormatException.
            return path
                .Split(new[] { separator }, System.StringSplitOptions.RemoveEmptyEntries )
                .Select(s => int.Parse(s))
                .ToList();
        }
    }
}
