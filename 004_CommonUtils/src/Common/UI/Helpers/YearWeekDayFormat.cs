/*
 * Immutable position and length pair whose LastIndex is Position plus Length, computed once in the
 * constructor; for example, position 4 and length 2 give 6.
 */
namespace Common.UI.Helpers
{
   public class YearWeekDayFormat
    {
        public int Position { get; private set; }
        public int Length { get; private set; }
        public int LastIndex { get; private set; }

        public YearWeekDayFormat(int position, int length)
        {
            Position = position;
            Length = length;
            LastIndex = Position + Length;
        }
    }
}
