using System.Collections.Generic;
using System.Linq;

namespace ZALRIRO.Common.Utils
{
    public class StringIndexPathComparer : IComparer<string>
    {
        private readonly char _separator;

        public StringIndexPathComparer(char separator = '.')
        {
            _separator = separator;
        }

        /// <summary>
        /// Compares segments as numbers, so "1.10" sorts after "1.9"; a shorter path that is a
        /// prefix of a longer one sorts first.
        /// </summary>
        public int Compare(string path1, string path2)
        {
           if(path1 == path2)
           {
               return 0;
           }
            // Non-numeric segments throw FormatException; the string check above means equal
            // strings never get parsed.
            var splitString1 = IntegerPath.ToIntegers(path1, _separator).ToList();
            var splitString2 = IntegerPath.ToIntegers(path2, _separator).ToList();

            for (var i = 0; i < splitString1.Count; i++)
            {
                if (splitString2.Count <= i)
                {
                    return 1;
                }

                // Subtraction can overflow for segments of opposite sign and large size, giving
                // the wrong sign.
                var comparerResult = splitString1[i] - splitString2[i];
                if (comparerResult != 0)
                {
                    return comparerResult;
                }
            }

            // Also reached for different strings that parse the same, such as "1.2" and "1..2";
            // this reports -1 in both directions.
            return -1;
        }

        /// <summary>
        /// The back-end sometimes sends weird indicies as strings in order to sort something to the back of the line.
        /// We need to convert this value to an index as C# expects it. The extra work is creating
        /// a path (which can be a multilayer path) in datamodel 5: {index}.{subindex}.{...}
        /// An exception is the weird index 999 or a PR with no index at all. It will be sent to the back manualy
        /// and converted in a large number that will be enough to sort this pricing in the end. This is done in the back-end.
        /// This converter will then take care of this and create the path in the way of a readable index path.
        /// </summary>
        /// <param name="weirdIndex">index as path string</param>
        /// <param name="separator">seperator of the path parts</param>
        /// <returns></returns>
        public static string GetValidIndexPathForSorting(string weirdIndex, char separator = '.')
        {
            if (string.IsNullOrWhiteSpace(weirdIndex))
            {
                // A missing index becomes a 10-digit value so that it sorts after padded real
                // indexes.
                return "9999999999";
            }
            // Pads each segment to 10 digits so that plain string order matches number order, for
            // example "3.12" becomes "0000000003.0000000012".
            return string.Join(new string(separator,1), weirdIndex.Split(new[] { separator }, System.StringSplitOptions.RemoveEmptyEntries).Select(o=>o.PadLeft(10, '0')));
        }
    }
}
