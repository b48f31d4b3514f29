/*
 * Represents a date as a year, a week number and a weekday numbered 1 for Monday through 7 for
 * Sunday, with year and week taken from TimeTools.GetWeekNumberAndYear. It can be built from a
 * DateTime, from numbers, or from seven characters laid out by FormatDict as four year digits, two
 * week digits and one day digit. The numeric constructor finds the matching date by scanning days.
 * The text form round-trips through ToString and the string conversions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Common.UI.Helpers;
using ZALRIRO.Common.Utils;

namespace Common.Utils
{
    public struct YearWeekDay : IFormattable
    {
        public static Dictionary<YearWeekDayTimePosition, YearWeekDayFormat> FormatDict { get; private set; }

        public static YearWeekDayFormat YearFormat { get; private set; }

        public static YearWeekDayFormat WeekFormat { get; private set; }

        public static YearWeekDayFormat DayFormat { get; private set; }

        private DateTime _dateTime;

        private TimeTools.WeekAndYear _weekAndYear;

        public int Year => _weekAndYear.Year;

        public int Week => _weekAndYear.Week;

        /// <summary>
        /// Shifts DayOfWeek so that Monday is 1. Sunday (0) gives (0+6)%7+1 = 7, and Monday (1)
        /// gives 7%7+1 = 1.
        /// </summary>
        public int Day => ((int) _dateTime.DayOfWeek + 6) % 7 + 1;

        /// <summary>
        /// Inverse of Day: 7 % 7 = 0 maps back to Sunday, while 1 to 6 map to Monday through
        /// Saturday.
        /// </summary>
        public DayOfWeek DayOfWeek => (DayOfWeek) (Day % 7);

        static YearWeekDay()
        {
            FormatDict = new Dictionary<YearWeekDayTimePosition, YearWeekDayFormat>()
            {
                {YearWeekDayTimePosition.Years, new YearWeekDayFormat(0, 4)},
                {YearWeekDayTimePosition.Weeks, new YearWeekDayFormat(4, 2)},
                {YearWeekDayTimePosition.Days, new YearWeekDayFormat(6, 1)}
            };
            YearFormat = FormatDict[YearWeekDayTimePosition.Years];
            WeekFormat = FormatDict[YearWeekDayTimePosition.Weeks];
            DayFormat = FormatDict[YearWeekDayTimePosition.Days];
        }

        public YearWeekDay(DateTime dateTime)
        {
            _dateTime = dateTime;
            _weekAndYear = TimeTools.GetWeekNumberAndYear(_dateTime);
        }

        public YearWeekDay(string text)
        {
            if (text.Length != 7)
            {
                throw new ArgumentException("String length is not 7!");
            }

            var year = GetProperty(text, YearFormat);
            var week = GetProperty(text, WeekFormat);
            var day = GetProperty(text, DayFormat);

            // int.Parse throws FormatException for a part that is not a number. The date is then
            // found through the numeric constructor and its DateTime conversion.
            _dateTime = new YearWeekDay(year, week, day);
            _weekAndYear = TimeTools.GetWeekNumberAndYear(_dateTime);
        }

        public YearWeekDay(int year, int week, int day) : this(year, week, (DayOfWeek) (day % 7))
        {
        }

        public YearWeekDay(int year, int week, DayOfWeek dayOfWeek)
        {
            var currentDateTime = TimeTools.GetFirstDateOfWeek(year, week);
            // Starts from TimeTools' first date of the week and walks forward one day at a time,
            // for up to 380 days. It stops at the first date that reports the wanted year and week
            // and has the wanted weekday; if none does, ArgumentException is thrown.
            for (var i = 0; i < 380; i++)
            {
                var weekAndYear = TimeTools.GetWeekNumberAndYear(currentDateTime);
                if (weekAndYear.Year == year && weekAndYear.Week == week && currentDateTime.DayOfWeek == dayOfWeek)
                {
                    _dateTime = currentDateTime;
                    _weekAndYear = TimeTools.GetWeekNumberAndYear(_dateTime);
                    return;
                }

                currentDateTime = currentDateTime.AddDays(1);
            }

            throw new ArgumentException("Invalid date!");
        }

        public static explicit operator YearWeekDay(string text)
        {
            return new YearWeekDay(text);
        }

        public static implicit operator string(YearWeekDay date)
        {
            return date.ToString();
        }

        public static implicit operator DateTime(YearWeekDay date)
        {
            return date._dateTime;
        }

        private static int GetProperty(string text, YearWeekDayFormat format)
        {
            return int.Parse(text.Substring(format.Position, format.Length));
        }

        private static int? GetPropertySafe(string text, YearWeekDayFormat format)
        {
            if (!int.TryParse(text.Substring(format.Position, format.Length), out var result))
            {
                return null;
            }

            return result;
        }

        public static bool IsValid(string text)
        {
            if (text.Length != 7)
            {
                return false;
            }

            var year = GetPropertySafe(text, YearFormat);
            var week = GetPropertySafe(text, WeekFormat);
            var day = GetPropertySafe(text, DayFormat);

            // Day 0 would otherwise pass as Sunday, because the constructor uses day % 7.
            // DateTime's year range is 1 to 9999.
            if (year == null || year.Value < DateTime.MinValue.Year || year.Value > DateTime.MaxValue.Year || week == null ||
                week.Value < 1 || week.Value > 53 || day == null || day.Value < 1 || day.Value > 7)
            {
                return false;
            }

            try
            {
                // Whether the week exists in that year is only known by attempting the
                // construction, so any exception it throws counts as invalid.
                var yearWeekDay = new YearWeekDay(year.Value, week.Value, day.Value);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            // The tokens are replaced in the pattern first and the standard DateTime formatting
            // runs last, so letters of the month and day names it writes are left as they are.
            format = format.Replace("YYYY", Year.ToString("D4", formatProvider));
            // WW is replaced before W; otherwise "WW" for week 3 would become "33" instead of
            // "03".
            format = format.Replace("WW", Week.ToString("D2", formatProvider));
            format = format.Replace("W", Week.ToString(formatProvider));
            format = format.Replace("D", Day.ToString(formatProvider));
            return _dateTime.ToString(format, formatProvider);
        }

        public override string ToString()
        {
            // Gives the seven-character text form; for example, year 2024, week 3 and day 5 give
            // "2024035".
            return string.Format("{0:D4}{1:D2}{2:D1}", Year, Week, Day);
        }

        public string ToString(string format)
        {
            return ToString(format, CultureInfo.CurrentUICulture);
        }
    }
}
