using System;
using System.Globalization;

namespace ZALRIRO.Common.Utils
{
    public static class TimeTools
    {
        /// <summary>
        /// Get week number with year (for example WW/YYYY)
        /// </summary>
        /// <param name="fromDate"></param>
        /// <returns></returns>
        public static WeekAndYear GetWeekNumberAndYear(DateTime fromDate)
        {
            WeekAndYear weekAndYear = new WeekAndYear();
            // Years 1 and 9999 return week 0, since the AddDays(-1) and AddYears(1) below would
            // run past the DateTime range.
            if (fromDate.Year <= DateTime.MinValue.Year || fromDate.Year >= DateTime.MaxValue.Year)
            {
                weekAndYear.Week = 0;
                weekAndYear.Year = fromDate.Year;
                return weekAndYear;
            }

            // Jan 1 of the same year, e.g. 15 Mar: AddDays(-14) gives 1 Mar, then AddMonths(-2)
            // gives 1 Jan.
            DateTime yearStart = fromDate.AddDays(-fromDate.Day + 1).AddMonths(-fromDate.Month + 1);
            DateTime yearEnd = yearStart.AddYears(1).AddDays(-1);

            // Indexed by the DayOfWeek of Jan 1 (Sunday = 0), so the division lands Jan 1 in week
            // 1 only when the year starts Monday to Thursday. E.g. a Thursday start gives (0 + 10)
            // / 7 = 1, a Friday start gives (0 + 4) / 7 = 0.
            int[] offsetWeights = new[] { 6, 7, 8, 9, 10, 4, 5 }; // weights for sun, mon, tue, etc.
            int week = (fromDate.Subtract(yearStart).Days + offsetWeights[(int)yearStart.DayOfWeek]) / 7;
            weekAndYear.Week = week;
            weekAndYear.Year = yearStart.Year;
            switch (week)
            {
                // First week of new year can actually start on Sunday and thus goes to either 53 or 0.
                // If 0, its actually the last of the previous year.
                case 0:
                    // Week 0 is re-evaluated as Dec 31 of the previous year, so it returns that
                    // year's last week and year.
                    return GetWeekNumberAndYear(yearStart.AddDays(-1));
                // the year may start in last week of previous year, and end in week 2 of the following year.
                case 53:
                    // The DayOfWeek order starts at Sunday = 0, so a Dec 31 from Sunday to
                    // Wednesday moves week 53 to week 1 of the next year.
                    if (yearEnd.DayOfWeek < DayOfWeek.Thursday)
                    {
                        weekAndYear.Week = 1;
                        weekAndYear.Year++;
                        return weekAndYear;
                    }
                    return weekAndYear;
                default:
                    return weekAndYear;
            }
        }

        /// <summary>
        /// Converts a week string (for example "01/2015") to first date of the week
        /// </summary>
        /// <param name="weekAndYear"></param>
        /// <returns></returns>
        public static DateTime? GetDateFromWeekAndYear(string weekAndYear)
        {
            // weekAndYear must not be null. Only the first '/' splits, so "01/2015/x" fails the
            // year parse and returns null.
            var splittedIndex = weekAndYear.IndexOf('/');
            if (splittedIndex <= -1) return null;

            var strWeek = weekAndYear.Substring(0, splittedIndex);
            var strYear = weekAndYear.Substring(splittedIndex + 1);

            int week, year;
            if (!int.TryParse(strWeek, out week)) return null;
            if (!int.TryParse(strYear, out year)) return null;

            return GetFirstDateOfWeek(year, week);
        }

        /// <summary>
        /// Returns the first date of the week for the specified year
        /// </summary>
        /// <param name="year"></param>
        /// <param name="weekOfYear"></param>
        /// <returns></returns>
        public static DateTime GetFirstDateOfWeek(int year, int weekOfYear)
        {
            DateTime jan1 = new DateTime(year, 1, 1);

            // Ranges from -2 (Saturday) to +4 (Sunday), so firstThursday can fall in the previous
            // December.
            int daysOffset = DayOfWeek.Thursday - jan1.DayOfWeek;

            DateTime firstThursday = jan1.AddDays(daysOffset);

            var cal = CultureInfo.InvariantCulture.Calendar;
            // Uses the Gregorian calendar with the ISO rule (four-day week, Monday start) to check
            // whether that Thursday is week 1.
            int firstWeek = cal.GetWeekOfYear(firstThursday, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

            var weekNum = weekOfYear;
            if (firstWeek <= 1)
            {
                weekNum -= 1;
            }

            var result = firstThursday.AddDays(weekNum * 7);

            // Steps back from Thursday to Monday. E.g. 2015: Jan 1 is a Thursday and week 1 gives
            // offset 0, so Jan 1 - 3 = Dec 29, 2014.
            return result.AddDays(-3);
        }

        /// <summary>
        /// Holder for week number and year
        /// </summary>
        public struct WeekAndYear : IComparable, IComparable<WeekAndYear>
        {
            public int Week { get; set; }
            public int Year { get; set; }

            /// <summary>
            /// Get maximum value for week and year
            /// </summary>
            public static readonly WeekAndYear MaxValue = new WeekAndYear
            {
                Week = 52,
                Year = int.MaxValue
            };

            public override bool Equals(object obj)
            {
                return obj is WeekAndYear && this == (WeekAndYear)obj;
            }

            /// <summary>
            /// Orders by year and then week, e.g. 35/2015 becomes 201535. Week must stay below 100
            /// for the order to hold.
            /// </summary>
            private int GetIntValue()
            {
                return Year * 100 + Week;
            }

            /// <summary>
            /// Equal values have equal Week and Year, so they always hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                return Week.GetHashCode() ^ Year.GetHashCode();
            }

            public static bool operator ==(WeekAndYear a, WeekAndYear b)
            {
                return a.Week == b.Week &&
                       a.Year == b.Year;
            }

            public static bool operator !=(WeekAndYear a, WeekAndYear b)
            {
                return !(a == b);
            }

            public static bool operator >(WeekAndYear a, WeekAndYear b)
            {
                return a.CompareTo(b) > 0;
            }

            public static bool operator <(WeekAndYear a, WeekAndYear b)
            {
                return a.CompareTo(b) < 0;
            }

            public static bool operator >=(WeekAndYear a, WeekAndYear b)
            {
                return a.CompareTo(b) >= 0;
            }

            public static bool operator <=(WeekAndYear a, WeekAndYear b)
            {
                return a.CompareTo(b) <= 0;
            }

            /// <summary>
            /// Returns a string that represents the current week and year (for example 35/2015)
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                return $"{Week}/{Year}";
            }

            public int CompareTo(object obj)
            {
                // A null argument throws rather than sorting first, and any type other than
                // WeekAndYear is rejected.
                if (obj == null) throw new ArgumentNullException(nameof(obj));
                if (!(obj is WeekAndYear)) throw new ArgumentException("Object is not of type WeekAndYear", nameof(obj));

                var other = (WeekAndYear)obj;
                return CompareTo(other);
            }

            public int CompareTo(WeekAndYear other)
            {
                return ((long)Year * 100 + Week).CompareTo((long)other.Year * 100 + other.Week);
            }
        }
    }
}
