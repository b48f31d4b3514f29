/*
 * Edits a date as digit text of year, week and day in overwrite mode, with each field's position
 * and length taken from YearWeekDay's formats, and keeps it in step with a DateTime property.
 * Space, Backspace, Delete, Cut and Paste are swallowed so the text length never changes, and
 * typed digits replace the character at the caret. Tab and Shift+Tab select the next or previous
 * field before leaving the control. Text that YearWeekDay rejects is replaced by the text for the
 * current DateTime, and a new DateTime rewrites the text.
 */
using Common.UI.Helpers;
using Common.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Common.UI
{
    public class WeekYearDayTextBox : TextBox
    {
        public static readonly DependencyProperty DateTimeProperty;

        static WeekYearDayTextBox()
        {
            DateTimeProperty = UIHelper.RegisterDependencyProperty(
                new FrameworkPropertyMetadata(
                    DateTime.MinValue,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    new PropertyChangedCallback(OnDateTimeChanged)
                    ),
                "DateTimeProperty");
            TextProperty.OverrideMetadata(
                typeof(WeekYearDayTextBox),
                new FrameworkPropertyMetadata(
                "0000000",
                    new PropertyChangedCallback(OnTextChanged)
                    )
                );
            CommandManager.RegisterClassCommandBinding(typeof(WeekYearDayTextBox), new CommandBinding(ApplicationCommands.Cut, CutExecuted));
            CommandManager.RegisterClassCommandBinding(typeof(WeekYearDayTextBox), new CommandBinding(ApplicationCommands.Paste, PasteExecuted));
        }

        /// <summary>
        /// Each assignment rewrites its digits in Text and so passes through OnTextChanged, which
        /// either takes the text into DateTime or restores the text from DateTime.
        /// </summary>
        public WeekYearDayTextBox()
        {
            Week = 1;
            Year = 1970;
            Day = 1;
        }

        public DateTime DateTime
        {
            get { return (DateTime)GetValue(DateTimeProperty); }
            set { SetValue(DateTimeProperty, value); }
        }

        /// <summary>
        /// A caret up to the year length counts as years, up to year plus week length as weeks, and
        /// beyond that as days, so the fields must lie in that order. A caret just after a field's
        /// last digit still belongs to that field.
        /// </summary>
        private YearWeekDayTimePosition Position
        {
            get
            {
                var yearFormat = YearWeekDay.YearFormat;
                var weekFormat = YearWeekDay.WeekFormat;
                if (CaretIndex <= yearFormat.Length)
                    return YearWeekDayTimePosition.Years;
                else if (CaretIndex <= yearFormat.Length + weekFormat.Length)
                    return YearWeekDayTimePosition.Weeks;
                else
                    return YearWeekDayTimePosition.Days;
            }
            set
            {
                SelectTime(value);
            }
        }

        public int Year
        {
            get { return GetProperty(YearWeekDay.YearFormat); }
            private set { SetProperty(value, YearWeekDay.YearFormat); }
        }

        public int Week
        {
            get { return GetProperty(YearWeekDay.WeekFormat); }
            private set { SetProperty(value, YearWeekDay.WeekFormat); }
        }

        public int Day
        {
            get { return GetProperty(YearWeekDay.DayFormat); }
            private set { SetProperty(value, YearWeekDay.DayFormat); }
        }

        public DayOfWeek DayOfWeek
        {
            get { return (DayOfWeek)(Day % 7); }
        }

        private void SelectTime(YearWeekDayTimePosition tp)
        {
            var format = YearWeekDay.FormatDict[tp];
            Select(format.Position, format.Length);
        }

        private void SelectCurrentTime()
        {
            SelectTime(Position);
        }

        /// <summary>
        /// The modulo over FormatDict's count wraps the enum's integer value, so the last field
        /// steps to the first; adding the count in PrevTimePosition keeps the result non-negative.
        /// </summary>
        private void NextTimePosition()
        {
            int newVal = ((int)Position + 1) % YearWeekDay.FormatDict.Count;
            Position = (YearWeekDayTimePosition)newVal;
        }

        private void PrevTimePosition()
        {
            Position = (YearWeekDayTimePosition)(((int)Position - 1 + YearWeekDay.FormatDict.Count) % YearWeekDay.FormatDict.Count);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Space || e.Key == Key.Back || e.Key == Key.Delete)
            {
                e.Handled = true;
            }
            else if (e.Key == Key.Tab)
            {
                // On the first field for Shift+Tab, or the last for Tab, the key stays unhandled
                // so focus leaves the control.
                if (Keyboard.GetKeyStates(Key.LeftShift).HasFlag(KeyStates.Down) ||
                       Keyboard.GetKeyStates(Key.RightShift).HasFlag(KeyStates.Down))
                {
                    if (Position != YearWeekDayTimePosition.Years)
                    {
                        PrevTimePosition();
                        e.Handled = true;
                    }
                }
                else if (Position != YearWeekDayTimePosition.Days)
                {
                    NextTimePosition();
                    e.Handled = true;
                }
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (e.Text.Length != 1 || !char.IsDigit(e.Text[0]))
            {
                e.Handled = true;
            }
            else
            {
                // A caret at the end steps back one so the digit replaces the final character; the
                // caret then lands after the typed digit without jumping to the next field.
                if (CaretIndex == Text.Length)
                    CaretIndex--;
                var oldCaretIndex = CaretIndex;
                Text = Text.Remove(CaretIndex, 1).Insert(CaretIndex, e.Text);
                CaretIndex = oldCaretIndex + 1;
                e.Handled = true;
            }

            base.OnPreviewTextInput(e);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            // Focusing selects the digits of the field the caret is in.
            SelectCurrentTime();
            base.OnGotFocus(e);
        }

        private bool CoerceCurrentPositionTime()
        {
            bool isMoveToNextTimePosition = false;
            if (!YearWeekDay.IsValid(Text))
            {
                switch (Position)
                {
                    case YearWeekDayTimePosition.Years:
                        Year = 0;
                        break;
                    case YearWeekDayTimePosition.Weeks:
                        Week = 1;
                        break;
                    case YearWeekDayTimePosition.Days:
                       Day = 1;
                        break;
                }
                SelectCurrentTime();
                isMoveToNextTimePosition = true;
            }
            return isMoveToNextTimePosition;
        }

        /// <summary>
        /// Reads a field's digits as an integer. SetProperty zero-pads the value to the field's
        /// length, so 5 in a two-digit field becomes "05", and puts the caret at the format's
        /// LastIndex.
        /// </summary>
        private int GetProperty(YearWeekDayFormat format)
        {
            return int.Parse(Text.Substring(format.Position, format.Length));
        }

        private void SetProperty(int value, YearWeekDayFormat format)
        {
            Text = Text.Remove(format.Position, format.Length).Insert(format.Position,
                value.ToString().PadLeft(format.Length, '0'));
            CaretIndex = format.LastIndex;
        }

        private static void CutExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
        }

        private static void PasteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Rejected text is overwritten with the text for the current DateTime, which undoes the
        /// edit that produced it.
        /// </summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tb = ((WeekYearDayTextBox)d);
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
            var tb = ((WeekYearDayTextBox)d);

            DateTime newVal = (DateTime)e.NewValue;
            DateTime oldVal = (DateTime)e.OldValue;

            if (newVal == oldVal) return;

            // A new DateTime replaces the whole text, not just one field.
            tb.Text = new YearWeekDay(newVal);
        }
    }
}
