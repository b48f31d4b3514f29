using System;

namespace ZALRIRO.Common.Utils
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Returns the int value for day of week for given date
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static int GetDayOfWeekInt(this DateTime date)
        {
            return date.DayOfWeek.AsInt();
        }

        /// <summary>
        /// Returns the int value for day of week
        /// </summary>
        /// <param name="dayOfWeek"></param>
        /// <returns></returns>
        public static int AsInt(this DayOfWeek dayOfWeek)
        {
            // ISO numbering: Monday = 1 through Sunday = 7, unlike the enum, where Sunday = 0.
            switch (dayOfWeek)
            {
                case DayOfWeek.Monday:
                    return 1;
                case DayOfWeek.Tuesday:
                    return 2;
                case DayOfWeek.Wednesday:
                    return 3;
                case DayOfWeek.Thursday:
                    return 4;
                case DayOfWeek.Friday:
                    return 5;
                case DayOfWeek.Saturday:
                    return 6;
                case DayOfWeek.Sunday:
                    return 7;
                default:
                    throw new InvalidOperationException("Unknown day of week - " + dayOfWeek);
            }
        }

        /// <summary>
        /// Wrapper for DateTime.Date
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DateTime StartOfDay(this DateTime date)
        {
            return date.Date;
        }

        /// <summary>
        /// Gets the date and sets the time to the end of the day (23:59:59.998)
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DateTime EndOfDay(this DateTime date)
        {
            // Going back 2 ms rather than 1 ms gives 23:59:59.998.
            return date.Date.AddDays(1).AddMilliseconds(-2);
        }
        
        /// <summary>
        /// Returns the start of week according to the specified date
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DateTime StartOfWeek(this DateTime date)
        {
            var diff = date.DayOfWeek - DayOfWeek.Monday;
            // Sunday gives -1 and becomes 6, so Sunday belongs to the week that started the Monday
            // before.
            if (diff < 0) diff += 7;

            // Time of day is dropped, so the result is always Monday at 00:00.
            return date.AddDays(-1 * diff).Date;
        }

        /// <summary>
        /// Get end of week (that is the sunday)
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DateTime EndOfWeek(this DateTime date)
        {
            var startOfWeek = date.StartOfWeek();
            // The result is the Sunday at 23:59:59.998.
            return startOfWeek.AddDays(7).AddMilliseconds(-2);
        }
        
        /// <summary>
        /// Get start of month relative to the specified date
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DateTime StartOfMonth(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }
        
        /// <summary>
        /// Get end of month relative to the specified date
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DateTime EndOfMonth(this DateTime date)
        {
            // Uses DaysInMonth, so February gives the 28th or 29th, at 23:59:59.998.
            return new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month)).EndOfDay();
        }
        
        /// <summary>
        ///  Add days to date, option to skip Weekend
        /// </summary>
        /// <param name="date">Start date</param>
        /// <param name="dayCount">Number of days to jump</param>
        /// <param name="skipWeekends">true to skip wekends</param>
        /// <returns></returns>
        public static DateTime AddDays(this DateTime date, uint dayCount, bool skipWeekends)
        {
            if (dayCount == 0)
            {
                return date;
            }

            if (!skipWeekends)
            {
                return date.AddDays(dayCount);
            }
            
            // Each weekend day in the plain range pushes the target one calendar day further.
            dayCount += GetWeekends(date.AddDays(1), date.AddDays(dayCount));

            var firstDate = date.AddDays(dayCount);

            //Adjust when the resulting date lands on a weekend
            int diff = (((int)(firstDate).DayOfWeek + 6) % 7) - 4;

            if (diff <= 0)
            {
                return firstDate;
            }

            // Saturday gets +2 and Sunday gets +1, so both land on the following Monday.
            diff = 3 - diff;

            return firstDate.AddDays(diff);
        }

        /// <summary>
        /// Get business days between selected dates
        /// </summary>
        /// <param name="startDate">Start Date</param>
        /// <param name="endDate">End Date</param>
        /// <returns></returns>
        public static uint GetBusinessDays(DateTime startDate, DateTime endDate)
        {
            if (startDate > endDate)
            {
                throw new ArgumentException("startDate is later than endDate");
            }

            // Both ends count. E.g. Monday to Friday: (4*5 + 4*2) / 7 = 4, +1 = 5. TotalDays is
            // fractional, so time of day affects the result before the uint cast truncates it.
            var calendarDays = 1 + ((endDate - startDate).TotalDays * 5
                                    - ((int)startDate.DayOfWeek - (int)endDate.DayOfWeek) * 2) / 7;

            // Ends on Saturday and starts on Sunday are trimmed, since the formula counts them as
            // weekdays.
            if (endDate.DayOfWeek == DayOfWeek.Saturday) calendarDays--;
            if (startDate.DayOfWeek == DayOfWeek.Sunday) calendarDays--;

            return (uint)calendarDays;
        }

        /// <summary>
        /// Get weekends between selected dates
        /// </summary>
        /// <param name="startDate">Start Date</param>
        /// <param name="endDate">End Date</param>
        /// <returns></returns>
        public static uint GetWeekends(DateTime startDate, DateTime endDate)
        {
            if (startDate > endDate)
            {
                throw new ArgumentException("startDate is later than endDate");
            }

            // Inclusive day count, e.g. Monday to Sunday = 7 days, minus 5 business days = 2
            // weekend days.
            var days = (uint)((endDate - startDate).TotalDays) + 1;
            var businessDays = GetBusinessDays(startDate, endDate);

            return days - businessDays;
        }
    }
}
