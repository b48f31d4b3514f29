/*
 * Displays a date as digit text of year, week and day, with positions and lengths taken from
 * YearWeekDay's formats, and keeps it in step with a DateTime property. Text that YearWeekDay
 * accepts sets DateTime, text it rejects is replaced by the text for the current DateTime, and a
 * new DateTime rewrites the text. The two callbacks stop feeding each other once both agree, since
 * setting a property to its current value raises no change.
 */
using Common.UI.Helpers;
using Common.Utils;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Common.UI
{
    public class WeekYearDayTextBlock : TextBlock
    {
        public static readonly DependencyProperty DateTimeProperty;

        static WeekYearDayTextBlock()
        {
            DateTimeProperty = UIHelper.RegisterDependencyProperty(
                new FrameworkPropertyMetadata(
                    DateTime.MinValue,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    new PropertyChangedCallback(OnDateTimeChanged)
                    ),
                "DateTimeProperty");
            TextProperty.OverrideMetadata(
                typeof(WeekYearDayTextBlock),
                new FrameworkPropertyMetadata(
                "0000000",
                    new PropertyChangedCallback(OnTextChanged)
                    )
                );
        }

        public WeekYearDayTextBlock()
        {
            // Starts from the text YearWeekDay gives for default(DateTime), through its implicit
            // conversion to string.
            Text = new YearWeekDay(default(DateTime));
        }

        public DateTime DateTime
        {
            get { return (DateTime)GetValue(DateTimeProperty); }
            set { SetValue(DateTimeProperty, value); }
        }

        public int Year
        {
            get { return GetProperty(YearWeekDay.YearFormat); }
        }

        public int Week
        {
            get { return GetProperty(YearWeekDay.WeekFormat); }
        }

        public int Day
        {
            get { return GetProperty(YearWeekDay.DayFormat); }
        }

        /// <summary>
        /// Day 7 gives 0, Sunday, and day 1 gives Monday.
        /// </summary>
        public DayOfWeek DayOfWeek
        {
            get { return (DayOfWeek)(Day % 7); }
        }

        private int GetProperty(YearWeekDayFormat format)
        {
            return int.Parse(Text.Substring(format.Position, format.Length));
        }

        private void SetProperty(int value, YearWeekDayFormat format)
        {
            Text = Text.Remove(format.Position, format.Length).Insert(format.Position,
                value.ToString().PadLeft(format.Length, '0'));
        }

        /// <summary>
        /// Text that fails validation is reverted to the current DateTime rather than kept.
        /// </summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tb = ((WeekYearDayTextBlock)d);
            if (YearWeekDay.IsValid(tb.Text))
            {
                tb.DateTime = new YearWeekDay(tb.Text);
            }
            else
            {
                tb.Text = new YearWeekDay(tb.DateTime);
            }
        }

        private static void OnDateTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tb = ((WeekYearDayTextBlock)d);

            DateTime newVal = (DateTime)e.NewValue;
            DateTime oldVal = (DateTime)e.OldValue;

            if (newVal == oldVal) return;

            tb.Text = new YearWeekDay(newVal);
        }
    }
}
