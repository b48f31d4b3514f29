/*
 * Edits a time as a fixed eight-character text "HH:MM:SS" in overwrite mode and keeps it in step
 * with the Time property. Typed digits replace the character at the caret. Space, Backspace,
 * Delete, Cut and Paste are swallowed so the length and colons stay put. Tab and Shift+Tab move
 * between the three two-digit fields before leaving the control. After each digit the current
 * field is range-checked and the caret advanced; text changes set Time when minutes and seconds
 * are below 60, and Time changes write each field back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Common.UI
{
    public class TimeSpanTextBox : TextBox
    {
        /// <summary>
        /// TextBox's own Text callback, captured in the static constructor before the override so
        /// OnTextChanged can still call it.
        /// </summary>
        protected static PropertyChangedCallback TextPropertyChangedCallback;

        public static readonly DependencyProperty TimeProperty;

        public TimeSpanTextBox()
        {
            // Runs TextBox's handler once for the initial text, with an empty old value.
            TextPropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(TextProperty, string.Empty, this.Text));
        }

        /// <summary>
        /// Caret 0 to 2 means hours, 3 to 5 minutes and 6 to 8 seconds, so a caret just after a
        /// field's digits still belongs to it. Setting the property selects that field's two
        /// digits.
        /// </summary>
        private TimePositions TimePosition
        {
            get
            {
                if (CaretIndex <= 2)
                    return TimePositions.Hours;
                if (CaretIndex <= 5)
                    return TimePositions.Minutes;
                return TimePositions.Seconds;
            }
            set
            {
                switch (value)
                {
                    case TimePositions.Hours:
                        Select(0, 2);
                        break;
                    case TimePositions.Minutes:
                        Select(3, 2);
                        break;
                    case TimePositions.Seconds:
                        Select(6, 2);
                        break;
                }
            }
        }

        private void SelectCurrentTime()
        {
            switch (TimePosition)
            {
                case TimePositions.Hours:
                    Select(0, 2);
                    break;
                case TimePositions.Minutes:
                    Select(3, 2);
                    break;
                case TimePositions.Seconds:
                    Select(6, 2);
                    break;
            }
        }

        /// <summary>
        /// Both steps wrap modulo 3, adding 3 first when stepping back so hours go to seconds
        /// rather than -1; the Tab handler never steps past either end.
        /// </summary>
        private void NextTimePosition()
        {
            TimePosition = (TimePositions)(((int)TimePosition + 1) % 3);
        }

        private void PrevTimePosition()
        {
            TimePosition = (TimePositions)(((int)TimePosition - 1 + 3) % 3);
        }


        private bool IsValidValue()
        {
            return Minutes < 60 && Seconds < 60;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Swallowed so no character is removed or inserted and the colons stay at 2 and 5.
            if (e.Key == Key.Space || e.Key == Key.Back || e.Key == Key.Delete)
                e.Handled = true;

            // On seconds for Tab, or on hours for Shift+Tab, the key stays unhandled so normal
            // focus navigation leaves the control.
            if (e.Key == Key.Tab)
            {
                if (Keyboard.GetKeyStates(Key.LeftShift).HasFlag(KeyStates.Down) ||
                    Keyboard.GetKeyStates(Key.RightShift).HasFlag(KeyStates.Down))
                {
                    if (TimePosition != TimePositions.Hours)
                    {
                        PrevTimePosition();
                        e.Handled = true;
                    }
                }
                else if (TimePosition != TimePositions.Seconds)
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
                // A caret at the end or on a colon steps back one: with the caret at 2 in
                // "12:00:00", typing 3 gives "13:00:00" and then selects the minutes.
                if (CaretIndex == Text.Length || Text[CaretIndex] == ':')
                    CaretIndex--;
                var oldCaretIndex = CaretIndex;
                Text = Text.Remove(CaretIndex, 1).Insert(CaretIndex, e.Text);
                CaretIndex = oldCaretIndex + 1;
                // True means minutes or seconds were reset and stay selected; otherwise a caret
                // resting on a colon marks a finished field, so the next one is selected. After
                // the last seconds digit the caret is at 8, the end, so nothing moves.
                if (!CoerceCurrentPositionTime())
                {
                    if (CaretIndex < Text.Length && Text[CaretIndex] == ':')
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

        /// <summary>
        /// The private setters ignore negative values, pad to two digits and leave the caret just
        /// after the field, at 2, 5 or 8.
        /// </summary>
        public int Hours
        {
            get { return int.Parse(Text.Substring((int)TimePositions.Hours * 3, 2)); }
            private set
            {
                if (value < 0)
                    return;
                Text = Text.Remove((int)TimePositions.Hours * 3, 2).Insert((int)TimePositions.Hours * 3, value.ToString().PadLeft(2, '0'));
                CaretIndex = 2;
            }
        }

        public int Minutes
        {
            get
            {
                return int.Parse(Text.Substring((int)TimePositions.Minutes * 3, 2));
            }
            private set
            {
                if (value < 0)
                    return;
                Text = Text.Remove((int)TimePositions.Minutes * 3, 2).Insert((int)TimePositions.Minutes * 3, value.ToString().PadLeft(2, '0'));
                CaretIndex = 5;
            }
        }

        public int Seconds
        {
            get
            {
                return int.Parse(Text.Substring((int)TimePositions.Seconds * 3, 2));
            }
            private set
            {
                if (value < 0)
                    return;
                Text = Text.Remove((int)TimePositions.Seconds * 3, 2).Insert((int)TimePositions.Seconds * 3, value.ToString().PadLeft(2, '0'));
                CaretIndex = 8;
            }
        }

        /// <summary>
        /// Hours above 23 reset to 00 and keep the field selected, otherwise the caret moves on after the second digit;
        /// minutes or seconds above 59 reset to 00 and are reported to the caller.
        /// </summary>
        private bool CoerceCurrentPositionTime()
        {
            // With "20:00:00" and the caret at 1, typing 5 gives "25:00:00" with the caret at 2;
            // 25 exceeds 23, so the text becomes "00:00:00" with the hours selected. Typing 3
            // instead gives 23 and moves on to the minutes.
            bool isMoveToNextTimePosition = false;
            switch (TimePosition)
            {
                case TimeSpanTextBox.TimePositions.Hours:
                    if (Hours > 23)
                    {
                        Hours = 0;
                        SelectCurrentTime();
                    }
                    else if (CaretIndex == 2)
                        NextTimePosition();
                    break;
                case TimeSpanTextBox.TimePositions.Minutes:
                    if (Minutes > 59)
                    {
                        Minutes = 0;
                        SelectCurrentTime();
                        isMoveToNextTimePosition = true;
                    }
                    break;
                case TimeSpanTextBox.TimePositions.Seconds:
                    if (Seconds > 59)
                    {
                        Seconds = 0;
                        SelectCurrentTime();
                        isMoveToNextTimePosition = true;
                    }
                    break;
            }
            return isMoveToNextTimePosition;
        }

        static TimeSpanTextBox()
        {
            TimeProperty = DependencyProperty.Register("Time", typeof(TimeSpan), typeof(TimeSpanTextBox),
                new UIPropertyMetadata(TimeSpan.MinValue, new PropertyChangedCallback(OnTimeChanged)));
            TextPropertyChangedCallback = TextProperty.GetMetadata(typeof(TextBox)).PropertyChangedCallback;
            // Text defaults to "00:00:00", binds two-way by default and updates its source on
            // every change, so a bound source sees each typed digit.
            TextProperty.OverrideMetadata(
                typeof(TimeSpanTextBox),
                new FrameworkPropertyMetadata(
                "00:00:00",
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault |
                    FrameworkPropertyMetadataOptions.Journal,
                    new PropertyChangedCallback(OnTextChanged),
                    new CoerceValueCallback(OnCoerceCallback),
                    true,
                    System.Windows.Data.UpdateSourceTrigger.PropertyChanged
                    )
            );
            CommandManager.RegisterClassCommandBinding(typeof(TimeSpanTextBox), new CommandBinding(ApplicationCommands.Cut, CutExecuted));
            CommandManager.RegisterClassCommandBinding(typeof(TimeSpanTextBox), new CommandBinding(ApplicationCommands.Paste, PasteExecuted));
        }

        private static object OnCoerceCallback(DependencyObject d, object basevalue)
        {
            return basevalue;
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
        /// Text with minutes or seconds of 60 or more leaves Time unchanged; TextBox's own handler
        /// runs in either case.
        /// </summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var timeTextBox = (TimeSpanTextBox)d;
            if (timeTextBox.IsValidValue())
                timeTextBox.Time = new TimeSpan(timeTextBox.Hours, timeTextBox.Minutes, timeTextBox.Seconds);
            TextPropertyChangedCallback(d, e);
        }

        public TimeSpan Time
        {
            get { return (TimeSpan)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }

        /// <summary>
        /// Each setter rewrites Text, whose handler pushes an intermediate Time back. That nested
        /// call finds the text already matching and returns, and after the seconds are written Time
        /// matches the fields shown.
        /// </summary>
        private static void OnTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var timeTextBox = (TimeSpanTextBox)d;

            TimeSpan newVal = (TimeSpan)e.NewValue;

            if (timeTextBox.Hours == (int)newVal.TotalHours && timeTextBox.Minutes == newVal.Minutes &&
                timeTextBox.Seconds == newVal.Seconds)
                return;

            timeTextBox.Hours = newVal.Hours;
            timeTextBox.Minutes = newVal.Minutes;
            timeTextBox.Seconds = newVal.Seconds;
        }

        private enum TimePositions
        {
            Hours = 0,
            Minutes = 1,
            Seconds = 2,
        }

    }
}
