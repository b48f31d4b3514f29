/*
 * Bindable state of one button. Every setter except Command raises PropertyChanged with its
 * property's name, so a bound view follows each change.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace Common.UI.ViewModels
{
    /// <summary>
    /// One button of a message window: its caption, command and role (default / cancel).
    /// </summary>
    public class ButtonProperties : INotifyPropertyChanged
    {
        private bool _isDefault;
        private bool _isCancel;
        private bool _isVisible;
        private string _content;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Command raises no PropertyChanged, so a binding does not pick up a later assignment; set
        /// it before the view binds.
        /// </summary>
        public ICommand Command { get; set; }

        public bool IsDefault
        {
            get { return _isDefault; }
            // The setters raise the event even when the new value equals the old one.
            set { _isDefault = value; OnPropertyChanged(nameof(IsDefault)); }
        }

        public bool IsCancel
        {
            get { return _isCancel; }
            set { _isCancel = value; OnPropertyChanged(nameof(IsCancel)); }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; OnPropertyChanged(nameof(IsVisible)); }
        }

        public string Content
        {
            get { return _content; }
            set { _content = value; OnPropertyChanged(nameof(Content)); }
        }

        /// <summary>
        /// Raises the event on the calling thread for the handlers attached at that moment; with
        /// none attached nothing happens.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
