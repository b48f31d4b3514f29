/*
 * Backs a question dialog that gathers either free text or, when an item list is given, a value
 * chosen from a combo box. The first constructor sets up a text-only prompt. The second also
 * stores the items, a default value and whether the combo box is editable. OKCommand only calls
 * Close, leaving Text and Value as the user left them, while CancelCommand sets Cancelled and
 * clears both to null first. The question also serves as the window title through Display.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Common.UI.MVVM;
using Tomers.WPF.Localization;

namespace Common.UI.ViewModels
{
    public class PromptViewModel : ViewModelBase
    {
        private string _question;
        private string _text = string.Empty;
        private object _value;
        private IEnumerable<object> _items;

        private ICommand _okCommand;
        private ICommand _cancelCommand;


        public PromptViewModel(string question, string defaultText = "")
        {
            // Null question or default text becomes an empty string, so Text is not null until a
            // cancel.
            this.Question = question ?? string.Empty;
            this.Text = defaultText ?? string.Empty;
        }

        public PromptViewModel(string question, IEnumerable<object> items, bool isEditable = false,
            object defaultValue = null, string defaultText = "")
        {
            this.Question = question ?? string.Empty;
            this.Text = defaultText ?? string.Empty;
            this.Value = defaultValue;

            this.Items = items;
            this.IsEditable = isEditable;
        }

        /// <summary>
        /// Set only by CancelCommandExecuted; it tells a cancel apart from an OK with empty text.
        /// </summary>
        public bool Cancelled { get; private set; } = false;

        /// <summary>
        /// Is it prompt with combobox or not
        /// </summary>
        public bool ShowCombobox => this.Items != null;

        /// <summary>
        /// Plain auto-property: changing it after the view is bound raises no change notification.
        /// </summary>
        public bool IsEditable { get; set; } = false;

        /// <summary>
        /// Question
        /// </summary>
        public string Question
        {
            get { return _question; }
            set
            {
                _question = value;
                OnPropertyChanged("Question");
            }
        }

        /// <summary>
        /// Text
        /// </summary>
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                OnPropertyChanged("Text");
            }
        }

        /// <summary>
        /// Value
        /// </summary>
        public object Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Items
        /// </summary>
        public IEnumerable<object> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                OnPropertyChanged("Items");
            }
        }

        /// <summary>
        /// OKCommand
        /// </summary>
        public ICommand OKCommand => _okCommand ?? (_okCommand = new RelayCommand(OKCommandExecuted, OKCommandCanExecute));

        private void OKCommandExecuted(object param)
        {
            this.Close();
        }

        private bool OKCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// CancelCommand
        /// </summary>
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(CancelCommandExecuted, CancelCommandCanExecute));

        private void CancelCommandExecuted(object param)
        {
            Cancelled = true;
            // Both results are cleared, so a caller that ignores Cancelled still sees null rather
            // than partial input.
            this.Value = null;
            this.Text = null;
            this.Close();
        }

        private bool CancelCommandCanExecute(object param)
        {
            return true;
        }

        public override string Display
        {
            get { return Question; }
        }
    }
}
