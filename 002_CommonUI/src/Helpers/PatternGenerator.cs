/*
 * Maps an index modulo 7 to a six-hex-digit format with {0} in the red, green or blue slots: first
 * single channels, then pairs, then all three.
 */
using System;

namespace Common.UI.Helpers
{
    public class PatternGenerator
    {
        public static string NextPattern(int index)
        {
            switch (index % 7)
            {
                case 0:
                    return "{0}0000";
                case 1:
                    return "00{0}00";
                case 2:
                    return "0000{0}";
                case 3:
                    return "{0}{0}00";
                case 4:
                    return "{0}00{0}";
                case 5:
                    return "00{0}{0}";
                case 6:
                    return "{0}{0}{0}";
                default:
                    // Reached by negative indexes, because C# remainder keeps the sign; for
                    // example, -1 % 7 is -1.
                    throw new Exception("Math error");
            }
        }
    }
}
