/*
 * TextBlock that shows the ISO 8601 week number of the calendar row it occupies, taking the row
 * from its own Grid.Row value. It hooks the assigned Calendar's display mode and display date
 * changes and recomputes the text on each.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Calendar = System.Windows.Controls.Calendar;

namespace Common.UI.Controls
{
    public class WeekNumber : TextBlock
    {
        public static readonly DependencyProperty CalendarProperty =
            DependencyProperty.Register("Calendar", typeof(Calendar), typeof(WeekNumber),
                new FrameworkPropertyMetadata(OnCalendarChanged));


        public Calendar Calendar
        {
            get
            {
                return (Calendar) GetValue(CalendarProperty);
            }
            set
            {
                SetValue(CalendarProperty, value);
            }
        }

        private static void OnCalendarChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as WeekNumber).OnCalendarChanged(args);
        }

        private void OnCalendarChanged(DependencyPropertyChangedEventArgs args)
        {
            // Unhooks the previous calendar so it no longer rewrites this text.
            if (args.OldValue != null)
            {
                (args.OldValue as Calendar).DisplayModeChanged -= OnCalendarDisplayModeChanged;
                (args.OldValue as Calendar).DisplayDateChanged -= OnCalendarDisplayDateChanged;
                Text = "";
            }

            if (args.NewValue != null)
            {
                (args.NewValue as Calendar).DisplayModeChanged += OnCalendarDisplayModeChanged;
                (args.NewValue as Calendar).DisplayDateChanged += OnCalendarDisplayDateChanged;
                SetText();
            }
        }

        private void OnCalendarDisplayModeChanged(object sender, CalendarModeChangedEventArgs args)
        {
            SetText();
        }

        private void OnCalendarDisplayDateChanged(object sender, CalendarDateChangedEventArgs args)
        {
            SetText();
        }

        private static int WeekOfYearISO8601(DateTime date)
        {
            // Moves the date to the Thursday of its Monday-to-Sunday week (a Sunday goes back
            // three days, a Monday forward three). That Thursday's year and FirstFourDayWeek
            // number match the ISO week.
            var day = (int)CultureInfo.InvariantCulture.Calendar.GetDayOfWeek(date);
            return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(date.AddDays(4 - (day == 0 ? 7 : day)),
                CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
        }

        void SetText()
        {
            //only show week numbers in month view
            if (Calendar.DisplayMode != CalendarMode.Month)
            {
                Text = "";
                return;
            }

            var currentDate = Calendar.DisplayDate;

            var date = new DateTime(currentDate.Year, currentDate.Month, 1);

            var row = (int)GetValue(Grid.RowProperty);
            var rowOffset = 1;

            // Offset 1 maps row 1 to the week of the 1st. When the month starts on FirstDayOfWeek,
            // offset 2 maps row 2 there and row 1 to the week before, so row 3 becomes the 1st
            // plus 7 days.
            if (Calendar.FirstDayOfWeek == date.DayOfWeek)
                rowOffset = 2;

            var weekNumber = WeekOfYearISO8601(date.AddDays((row-rowOffset)*7));

            Text = weekNumber.ToString(CultureInfo.InvariantCulture);
        }
    }
}
