/*
 * Names the three units, years, weeks and days, a position can take.
 */
namespace Common.UI.Helpers
{
    public enum YearWeekDayTimePosition
    {
        Years,

        Weeks,

        Days
    }
}
