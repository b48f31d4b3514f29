/*
 * Converts version numbers to and from a bijective base-20 letter code built on the twenty letters
 * in acceptableChars, where 1 is the empty string, 2 is "A", 21 is "Y" and 22 is "AA". Within the
 * range ToLetters covers, ToLetters and ToNumber are inverses.
 */
using System;
using System.Linq;

namespace ZALRIRO.Common.Utils
{
    public static class VersionNumberConverter
    {
        public const int ACCEPTABLE_CHAR_LEN = 20;

        // Letters must be one of the chars that cannot be confused with another
        public static readonly char[] acceptableChars = new[]
        {
            'A',
            'B',
            'C',
            'D',
            'E',
            'F',
            'G',
            'H',
            'J',
            'K',
            'L',
            'M',
            'N',
            'P',
            'R',
            'T',
            'U',
            'V',
            'W',
            'Y'
        };

        /// <summary>
        /// ToNumber looks up digit positions in this string, so it must hold the letters in the
        /// same order as acceptableChars.
        /// </summary>
        public static readonly string acceptablesString = new string(acceptableChars);

        /// <summary>
        ///     Converts and integer to an acceptable string value
        /// </summary>
        /// <param name="versionNumber"></param>
        /// <returns></returns>
        public static string ToLetters(int versionNumber)
        {
            if (versionNumber < 1)
                throw new ArgumentException("Version numbers less than 1 are not supported");

            if (versionNumber == 1)
                return string.Empty;
            // Shifting down by one lets the empty string stand for 1, so every remaining value
            // maps to a letter sequence with no zero digit.
            versionNumber = versionNumber - 1;

            var letters = "";
            for (var i = 0; i < 5; i++)
            {
                if (versionNumber <= 0)
                    continue;
                // Subtracting one before the modulo and the division gives digits 1 to 20 instead
                // of 0 to 19; for 22, the shifted 21 gives 'A' with 1 left over, then 'A' again,
                // so "AA".
                var item = (versionNumber - 1) % ACCEPTABLE_CHAR_LEN;
                letters = acceptableChars[item] + letters;
                versionNumber = (versionNumber - 1) / ACCEPTABLE_CHAR_LEN;
            }

            return letters;
        }

        /// <summary>
        ///     Takes a string of version letters and computes the actual version number
        /// </summary>
        /// <param name="letters"></param>
        /// <returns></returns>
        public static int ToNumber(string letters)
        {
            var versionNumber = 1;

            //if no letters, return default
            if (string.IsNullOrWhiteSpace(letters))
                return versionNumber;

            if (!letters.All(char.IsLetter) ||
                !letters.All(x => acceptableChars.Contains(x)))
                throw new ArgumentException("Only letters can be converterted to version number");

            var multiplier = 1;
            for (var i = letters.Length - 1; i >= 0; i--)
            {
                var itemPosition = acceptablesString.IndexOf(letters[i]);
                if (itemPosition < 0)
                    continue;
                // Each letter adds its 1-based position times a power of 20, starting from the
                // rightmost letter, so "AA" gives 1 + 1 + 20 = 22.
                versionNumber = versionNumber + multiplier * (itemPosition + 1);
                multiplier *= ACCEPTABLE_CHAR_LEN;
            }

            return versionNumber;
        }
    }
}
