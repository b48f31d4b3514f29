/*
 * Shows a dictionary of named texts as text boxes. No entries gives an empty control, one entry
 * gives a single bordered text box, and several give a tab control with one borderless text box
 * per key, each under a header showing its key. Assigning Texts builds the content through
 * OnTextsChanged and GetControl, and each box copies the display properties as they are at that
 * moment. Edits flow back by writing the box's text into the same dictionary under the key kept in
 * its Tag; because this changes the dictionary rather than replacing it, nothing is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Common.UI
{
    public class TabTextBox : ContentControl
    {
        /// <summary>
        /// Only this property has a change callback, so assigning a new dictionary is the sole
        /// trigger for rebuilding Content; setting fonts, read-only state or scrolling afterwards
        /// does not reach boxes already built.
        /// </summary>
        public static readonly DependencyProperty TextsProperty =
           DependencyProperty.Register("Texts", typeof(Dictionary<string, string>), typeof(TabTextBox),
           new FrameworkPropertyMetadata(new PropertyChangedCallback(OnTextsChanged)));
        public Dictionary<string, string> Texts
        {
            get { return (Dictionary<string, string>)GetValue(TextsProperty); }
            set { SetValue(TextsProperty, value); }
        }

        public static readonly DependencyProperty TabFontSizeProperty =
           DependencyProperty.Register("TabFontSize", typeof(int), typeof(TabTextBox),
           new FrameworkPropertyMetadata());
        public int TabFontSize
        {
            get { return (int)GetValue(TabFontSizeProperty); }
            set { SetValue(TabFontSizeProperty, value); }
        }

        public static readonly DependencyProperty TextFontSizeProperty =
           DependencyProperty.Register("TextFontSize", typeof(int), typeof(TabTextBox),
           new FrameworkPropertyMetadata());
        public int TextFontSize
        {
            get { return (int)GetValue(TextFontSizeProperty); }
            set { SetValue(TextFontSizeProperty, value); }
        }

        public static readonly DependencyProperty IsReadOnlyProperty =
           DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TabTextBox),
           new FrameworkPropertyMetadata());
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty AcceptsReturnProperty =
           DependencyProperty.Register("AcceptsReturn", typeof(bool), typeof(TabTextBox),
           new FrameworkPropertyMetadata());
        public bool AcceptsReturn
        {
            get { return (bool)GetValue(AcceptsReturnProperty); }
            set { SetValue(AcceptsReturnProperty, value); }
        }

        public static readonly DependencyProperty TextBoxHeightProperty =
           DependencyProperty.Register("TextBoxHeight", typeof(double?), typeof(TabTextBox),
           new FrameworkPropertyMetadata());
        public double? TextBoxHeight
        {
            get { return (double?)GetValue(TextBoxHeightProperty); }
            set { SetValue(TextBoxHeightProperty, value); }
        }

        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty =
           DependencyProperty.Register("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(TabTextBox),
           new FrameworkPropertyMetadata());
        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); }
            set { SetValue(VerticalScrollBarVisibilityProperty, value); }
        }

        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty =
           DependencyProperty.Register("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(TabTextBox),
           new FrameworkPropertyMetadata());
        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); }
            set { SetValue(HorizontalScrollBarVisibilityProperty, value); }
        }        

        public TabTextBox()
        {
        }

        /// <summary>
        /// With keys A, B, C the loop adds C, B, A to a right-to-left strip, so headers read A, B,
        /// C from left to right, and A, added last, ends up selected: the first key in enumeration
        /// order is shown first.
        /// </summary>
        private Control GetControl()
        {
            // The wrapper never takes focus itself, leaving focus to the text boxes inside.
            Focusable = false;
            TabControl tabControl = new TabControl();
            tabControl.FlowDirection = FlowDirection.RightToLeft;
            // For null or empty Texts the tab control built above is discarded and an empty
            // Control is returned.
            if (Texts == null || Texts.Keys.Count == 0)
                return new Control();
            TabItem selectedTab = null;
            if (Texts.Count == 1)
            {
                // A single entry gets no tab strip, and its box keeps its border since no tab item
                // frames it.
                return GetTextBox(Texts.First().Key, Texts.First().Value, true);
            }
            foreach (var k in Texts.Keys.Reverse())
            {
                TabItem tabItem = new TabItem();
                // Items switch back to left-to-right so headers and text read normally inside the
                // mirrored strip.
                tabItem.FlowDirection = FlowDirection.LeftToRight;
                tabItem.FontSize = TabFontSize;
                tabItem.Header = k;
                var textBox = GetTextBox(k, Texts[k], false);
                tabItem.Content = textBox;
                tabControl.Items.Add(tabItem);
                selectedTab = tabItem;
            }

            if (selectedTab != null)
                selectedTab.IsSelected = true;
            return tabControl;
        }

        /// <summary>
        /// A key no longer present in Texts is ignored rather than added back.
        /// </summary>
        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var senderTextBox = (TextBox)sender;
            if (senderTextBox != null)
            {
                string key = senderTextBox.Tag as string;
                if (Texts.ContainsKey(key))
                {
                    Texts[key] = senderTextBox.Text;
                }
            }
        }

        /// <summary>
        /// Replaces the whole Content, discarding the previous boxes, each time Texts gets a new
        /// value.
        /// </summary>
        private static void OnTextsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tabControl = (TabTextBox)d;
            tabControl.Content = tabControl.GetControl();
        }

        /// <summary>
        /// The key goes into Tag so textBox_TextChanged can find its entry. Read-only boxes look
        /// like plain text: transparent, borderless and skipped by Tab. The TextChanged handler is
        /// attached only after Text is set, so the initial value is not written back into the
        /// dictionary.
        /// </summary>
        private TextBox GetTextBox(string key, string value, bool withBorder)
        {
            TextBox textBox = new TextBox();
            textBox.Tag = key;
            textBox.Text = value;
            textBox.IsReadOnly = IsReadOnly;
            textBox.AcceptsReturn = AcceptsReturn;
            textBox.VerticalContentAlignment = VerticalContentAlignment;
            textBox.HorizontalScrollBarVisibility = HorizontalScrollBarVisibility;
            textBox.VerticalScrollBarVisibility = VerticalScrollBarVisibility;
            if (TextBoxHeight != null)
                textBox.Height = TextBoxHeight.Value;
            if (IsReadOnly)
            {
                textBox.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
                textBox.BorderThickness = new Thickness(0);
                textBox.IsTabStop = false;
            }
            if (!withBorder)
            {
                textBox.BorderThickness = new Thickness(0);
            }

            textBox.FontSize = TextFontSize;
            textBox.TextChanged += textBox_TextChanged;
            textBox.Margin = new Thickness(0);
            return textBox;
        }

    }
}
