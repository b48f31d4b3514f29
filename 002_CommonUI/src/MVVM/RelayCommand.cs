/*
 * Defines a WPF command that runs a delegate, guarded by an optional predicate, and carries
 * bindable presentation data: text, icon URI, input gesture, button style, sub-commands and
 * checked state. All constructors chain to the full one, which loads the shared resource
 * dictionary and picks a button style from the style enum. Whether the command can run is
 * re-queried through CommandManager rather than raised by the command itself.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Common.UI.MVVM
{
    public class RelayCommand : ICommand, INotifyPropertyChanged
    {
        /// <summary>
        /// Each value selects a keyed style in the Common.UI resource dictionary when the command
        /// is constructed.
        /// </summary>
        public enum CommandButtonStyle
        {
            Default,
            Add,
            Edit,
            Remove,
            Ok,
            Save,
            Cancel,
            Mini
        }

        /// <summary>
        /// A no-op command that can always run; its text is "(separator)". Being static, it is
        /// constructed, resource load included, during type initialization.
        /// </summary>
        public static readonly ICommand MenuSeparator = new RelayCommand(o => { }, o => true, "(separator)");

        private readonly Action<object> _execute;
        private InputGesture _inputGesture;
        private string _text;
        private string _iconUri;
        private Style _buttonStyle;
        private bool _isCheckable;
        private bool _isChecked;

        /// <summary>
        /// Public and settable, unlike the execute delegate. Replacing it raises nothing, so the UI
        /// sees the change only at the next requery.
        /// </summary>
        public Predicate<object> CanExecutePredicate { get; set; }

        /// <summary>
        /// With no predicate, CanExecute always returns true.
        /// </summary>
        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute, ObservableCollection<ICommand> subCommands = null, InputGesture inputGesture = null)
            : this(execute, canExecute, string.Empty, null, inputGesture, CommandButtonStyle.Default, subCommands)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute, string text, ObservableCollection<ICommand> subCommands = null)
            : this(execute, canExecute, text, null, null, CommandButtonStyle.Default, subCommands)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute, CommandButtonStyle style)
            : this(execute, canExecute, string.Empty, null, null, style)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute, string text, CommandButtonStyle style)
            : this(execute, canExecute, text, null, null, style)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute, string text, string iconUri)
            : this(execute, canExecute, text, iconUri, null, CommandButtonStyle.Default)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute, string text, string iconUri, InputGesture inputGesture)
            : this(execute, canExecute, text, iconUri, inputGesture, CommandButtonStyle.Default)
        {
        }

        /// <summary>
        /// The full constructor: every other overload ends here, passing empty text, null icon and
        /// gesture, and the Default style when those are not given.
        /// </summary>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute, string text, string iconUri, InputGesture inputGesture, CommandButtonStyle style, ObservableCollection<ICommand> subCommands = null)
        {
            _execute = execute;
            CanExecutePredicate = canExecute;
            _text = text;
            _iconUri = iconUri;
            _inputGesture = inputGesture;

            // Runs on every construction. The pack URI points into the Common.UI assembly; loading
            // fails if that resource is missing, and the cast throws if its root is not a
            // ResourceDictionary.
            ResourceDictionary commonDict = (ResourceDictionary)Application.LoadComponent(new Uri("/Common.UI;component/ResourceDictionary.xaml", UriKind.RelativeOrAbsolute));

            // sub commands
            SubCommands = subCommands;

            _isCheckable = false;
            _isChecked = false;

            // The ResourceDictionary indexer returns null for a missing key, so a missing style
            // leaves ButtonStyle null; a style value outside the enum matches no case and also
            // leaves it null.
            switch(style)
            {
                case CommandButtonStyle.Default:
                    _buttonStyle = (Style)commonDict["ButtonStyle_Standard"];
                    break;
                case CommandButtonStyle.Add:
                    _buttonStyle = (Style)commonDict["ButtonStyle_Add"];
                    break;
                case CommandButtonStyle.Edit:
                    _buttonStyle = (Style)commonDict["ButtonStyle_Edit"];
                    break;
                case CommandButtonStyle.Remove:
                    _buttonStyle = (Style)commonDict["ButtonStyle_Remove"];
                    break;
                case CommandButtonStyle.Ok:
                    _buttonStyle = (Style)commonDict["ButtonStyle_Ok"];
                    break;
                case CommandButtonStyle.Save:
                    _buttonStyle = (Style)commonDict["ButtonStyle_Save"];
                    break;
                case CommandButtonStyle.Cancel:
                    _buttonStyle = (Style)commonDict["ButtonStyle_Cancel"];
                    break;
                case CommandButtonStyle.Mini:
                    _buttonStyle = (Style)commonDict["ButtonStyle_Mini"];
                    break;
            }
        }

        /// <summary>
        /// Virtual, so subclasses can add conditions. Without a predicate the result is true.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        public virtual bool CanExecute(object parameter)
        {
            return (CanExecutePredicate == null) || CanExecutePredicate(parameter);
        }

        /// <summary>
        /// Handlers are attached to CommandManager.RequerySuggested, which WPF raises on input and
        /// focus changes or after CommandManager.InvalidateRequerySuggested; that event keeps only
        /// weak references, so subscribers must hold their own handler.
        /// </summary>
        public virtual event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        /// <summary>
        /// Does not consult CanExecute; callers that invoke it directly must check first.
        /// </summary>
        public virtual void Execute(object parameter)
        {
            _execute(parameter);
        }


        /// <summary>
        /// Replacing the collection raises no notification, although changes inside an
        /// ObservableCollection still notify on their own.
        /// </summary>
        public ObservableCollection<ICommand> SubCommands { get; set; }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                NotifyPropertyChanged("Text");
            }
        }
        public string IconUri
        {
            get { return _iconUri; }
            set 
            {
                _iconUri = value;
                NotifyPropertyChanged("IconUri");
            }
        }

        public InputGesture InputGesture
        {
            get { return _inputGesture; }
            set 
            {
                _inputGesture = value;
                NotifyPropertyChanged("InputGesture");
            }
        }

        /// <summary>
        /// Setting this replaces the style chosen from the enum in the constructor.
        /// </summary>
        public Style ButtonStyle
        {
            get { return _buttonStyle; }
            set 
            {
                _buttonStyle = value;
                NotifyPropertyChanged("ButtonStyle");
            }
        }

        /// <summary>
        /// Only stored here; Execute and CanExecute use the argument they receive, not this
        /// property.
        /// </summary>
        public Object Parameter { get; set; }

        /// <summary>
        /// Not tied to IsCheckable: setting it on a command that is not checkable still stores the
        /// value and notifies.
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                NotifyPropertyChanged("IsChecked");
            }
        }

        public bool IsCheckable
        {
            get { return _isCheckable; }
            set
            {
                _isCheckable = value;
                NotifyPropertyChanged("IsCheckable");
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises on every set, even when the new value equals the old one.
        /// </summary>
        protected virtual void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
