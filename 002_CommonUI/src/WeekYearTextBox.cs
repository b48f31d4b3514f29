/*
 * Edits a week and year as a fixed "WW/YYYY" text and keeps it in step with a two-way DateTime
 * property. Input is filtered so the text keeps seven characters: typed digits overwrite in place,
 * deletion, cut and paste are swallowed, and Tab moves between the week and year fields. A text
 * change with a valid week and year searches that year for a matching date and writes it to
 * DateTime, and a DateTime change rewrites the text.
 */
using ZALRIRO.Common.Utils;

using System;
using System.Windows;
using System.Windows.Input;


namespace Common.UI
{
    public class WeekYearTextBox : System.Windows.Controls.TextBox
    {
        public static readonly DependencyProperty DateTimeProperty = DependencyProperty.Register(
            "DateTime", typeof(DateTime), typeof(WeekYearTextBox), new FrameworkPropertyMetadata(DateTime.MinValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDateTimeChanged)
            );

        /// <summary>
        /// 1970 is outside the range IsValidValue accepts, so the initial "01/1970" text yields no
        /// DateTime.
        /// </summary>
        public WeekYearTextBox()
        {
            Week = 1;
            Year = 1970;
        }
        private enum TimePosition { Weeks = 0, Years = 1 }

        private TimePosition Position
        {
            get
            {
                // The slash sits at index 2, so a caret just before or just after it still counts
                // as the week field.
                if (CaretIndex <= 2)
                {
                    return TimePosition.Weeks;
                }

                return TimePosition.Years;
            }
            set
            {
                SelectTime(value);
            }
        }

        private void SelectTime(TimePosition tp)
        {
            switch (tp)
            {
                case TimePosition.Weeks:
                    Select(0, 2);
                    break;
                case TimePosition.Years:
                    Select(3, 4);
                    break;
            }
        }

        private void SelectCurrentTime()
        {
            SelectTime(Position);
        }

        private void NextTimePosition()
        {
            int x = ((int) Position + 1) % 2;
            Position = (TimePosition) x;
        }

        private void PrevTimePosition()
        {
            // Adding 2 before the modulo keeps the result non-negative: from Years (1) it gives 0,
            // and from Weeks (0) it gives (0-1+2)%2 = 1.
            Position = (TimePosition) (((int) Position - 1 + 2) % 2);
        }

        private bool IsValidValue()
        {
            // Accepts weeks 1 to 53 and years 1971 to 2099; both fields are checked, whichever one
            // is being edited.
            return Week > 0 && Week < 54 && Year > 1970 && Year < 2100;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // These keys would change the text's length, and Week and Year read fixed character
            // positions.
            if (e.Key == Key.Space || e.Key == Key.Back || e.Key == Key.Delete)
            {
                e.Handled = true;
            }
            else if (e.Key == Key.Tab)
            {
                // Shift+Tab from the year and Tab from the week move the selection inside the box;
                // from the other field the key is left unhandled, so normal focus navigation
                // happens.
                if (Keyboard.GetKeyStates(Key.LeftShift).HasFlag(KeyStates.Down) || Keyboard.GetKeyStates(Key.RightShift).HasFlag(KeyStates.Down))
                {
                    if (Position != TimePosition.Weeks)
                    {
                        PrevTimePosition();
                        e.Handled = true;
                    }
                        
                }
                else
                {
                    if (Position != TimePosition.Years)
                    {
                        NextTimePosition();
                        e.Handled = true;
                    }
                }
            }

            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (e.Text.Length != 1 || !Char.IsDigit(e.Text[ 0 ]))
            {
                e.Handled = true;
            }
            else
            {
                // Typing only overwrites: when the caret is at the end or on the slash it steps
                // back one, so the replaced character is a digit. Example: "05/2021" with the
                // caret at 2 and key 3 becomes "03/2021" with the caret at 2.
                if (CaretIndex == Text.Length || Text[ CaretIndex ] == '/')
                {
                    CaretIndex--;
                }

                int caret = CaretIndex;
                // Setting Text runs OnTextChanged, so DateTime can change after each keystroke.
                Text = Text.Remove(CaretIndex, 1).Insert(CaretIndex, e.Text);
                CaretIndex = caret + 1;

                // In the example above the caret lands on the slash, so the year field is selected
                // next; an invalid value is reset and reselected instead.
                if (!CoerceCurrentPositionTime() && CaretIndex < Text.Length && Text[ CaretIndex ] == '/')
                {
                    NextTimePosition();
                }

                e.Handled = true;
            }

            base.OnPreviewTextInput(e);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            SelectCurrentTime();
            base.OnGotFocus(e);
        }

        public int Week
        {
            get => int.Parse(Text.Substring(0, 2));
            private set
            {
                Text = Text.Remove(0, 2).Insert(0, value.ToString().PadLeft(2, '0'));
                CaretIndex = 2;
            }
        }
        public int Year
        {
            get => int.Parse(Text.Substring(3, 4));
            private set
            {
                Text = Text.Remove(3, 4).Insert(3, value.ToString().PadLeft(4, '0'));
                CaretIndex = 6;
            }
        }

        /// <summary>
        /// Returns true when it reset the field under the caret: an invalid value sets the week to
        /// 1 or the year to 0000, then that field is reselected.
        /// </summary>
        private bool CoerceCurrentPositionTime()
        {
            bool isCoerced = false;
            if (!IsValidValue())
            {

                switch (Position)
                {
                    case TimePosition.Weeks:
                        Week = 1;
                        break;
                    case TimePosition.Years:
                        Year = 0;
                        break;
                }

                SelectCurrentTime();
                isCoerced = true;
            }

            return isCoerced;
        }

        static WeekYearTextBox()
        {
            // The default text fixes the layout all other members rely on: two week digits, a
            // slash at index 2 and four year digits.
            TextProperty.OverrideMetadata(typeof(WeekYearTextBox), new FrameworkPropertyMetadata("00/0000", OnTextChanged));

            CommandManager.RegisterClassCommandBinding(typeof(WeekYearTextBox), new CommandBinding(ApplicationCommands.Cut, CutExecuted));
            CommandManager.RegisterClassCommandBinding(typeof(WeekYearTextBox), new CommandBinding(ApplicationCommands.Paste, PasteExecuted));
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
        /// Steps up to 367 days from 1 January of the typed year and assigns the first date whose
        /// week and year from TimeTools match the text; "05/2021" starts at 1 Jan 2021. Dates with
        /// the current DateTime's week and year are passed over, so text written by
        /// OnDateTimeChanged does not reassign DateTime.
        /// </summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var parent = (WeekYearTextBox) d;
            if (parent.IsValidValue())
            {

                var oldWY = TimeTools.GetWeekNumberAndYear(parent.DateTime);
                var tempTime = new DateTime(parent.Year, 1, 1);

                for (int i = 0; i < 367; i++)
                {
                    var wy = TimeTools.GetWeekNumberAndYear(tempTime);
                    if (wy.Week == parent.Week && wy.Year == parent.Year && wy != oldWY)
                    {
                        parent.DateTime = tempTime;
                        return;
                    }

                    tempTime = tempTime.AddDays(1);
                }
            }
        }

        public DateTime DateTime
        {
            get => (DateTime)GetValue(DateTimeProperty);
            set => SetValue(DateTimeProperty, value);
        }

        private static void OnDateTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var parent = (WeekYearTextBox) d;

            DateTime newDateTime = (DateTime) e.NewValue;
            DateTime oldDateTime = (DateTime) e.OldValue;

            if (newDateTime == oldDateTime)
            {
                return;
            }

            var wy = TimeTools.GetWeekNumberAndYear(newDateTime);
            // Week and year are written in one text change so no intermediate week/year pair is
            // pushed back into DateTime.
            parent.Text = wy.Week.ToString().PadLeft(2, '0') + "/" + wy.Year.ToString().PadLeft(4, '0');
            // Leaves the caret in the year field, so Position reads as Years.
            parent.CaretIndex = 6;
        }
    }
}
