/*
 * Immutable inclusive range of long values, with containment and overlap tests and equality based
 * on both ends.
 */
using System;
using System.Linq;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    public struct NumberRange
    {
        public readonly long Start;
        public readonly long End;

        public NumberRange(long start, long end)
        {
            Start = start;
            End = end;
        }

        /// <summary>
        /// Testing endpoints in both directions also catches one range lying wholly inside the
        /// other. Example: [3,4].Intersects([1,10]) fails the first two checks, then succeeds
        /// because [1,10] contains 4.
        /// </summary>
        public bool Intersects(NumberRange range)
        {
            if (Contains(range.End)) return true;
            if (Contains(range.Start)) return true;
            if (range.Contains(End)) return true;
            if (range.Contains(Start)) return true;
            return false;
        }

        public bool Contains(long number)
        {
            // Both ends are inclusive, and a range whose Start is greater than its End contains no
            // number.
            return Start <= number && End >= number;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is NumberRange))
                return false;
            var o = (NumberRange)obj;
            return Start == o.Start && End == o.End;
        }
        public override int GetHashCode()
        {
            // Multiplying Start by 397 before the XOR keeps swapped pairs apart: (1,2) hashes to
            // 399, while (2,1) hashes to 795.
            return (Start.GetHashCode() * 397) ^ End.GetHashCode();
        }
    }
}
