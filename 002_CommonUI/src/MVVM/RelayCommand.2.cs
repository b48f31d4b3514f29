using System;
using System.Windows.Input;

namespace Common.UI.MVVM
{
	/// <summary>
	/// A command whose sole purpose is to relay its functionality to other
	/// objects by invoking delegates. The default return value for the CanExecute
	/// method is 'true'
	/// </summary>
	public class RelayCommand<T> : ICommand, System.ComponentModel.INotifyPropertyChanged
	{
        readonly Action<T> _execute = null;
		readonly Predicate<T> _canExecute = null;
        private string _text;

		/// <summary>
		/// Creates a new command that can always execute.
		/// </summary>
		public RelayCommand(Action<T> execute)
			: this(execute, null)
		{
		}

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
            : this(execute, canExecute, string.Empty)
        {
        }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand(Action<T> execute, Predicate<T> canExecute, string text)
		{
			// A missing action fails here at construction, not later at Execute.
			if (execute == null)
			{
				throw new ArgumentNullException("execute");
			}

			_execute = execute;
			_canExecute = canExecute;
            _text = text;
		}
        #region ICommand Members

        /// <summary>
        /// Determines whether this <see cref="RelayCommand&lt;T&gt;"/> can execute in its current state.
        /// </summary>
        /// <param name="parameter">
        /// Data used by the command.  If the command does not require data to be passed, this object can be set to <see langword="null" />.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if this command can be executed; otherwise, <see langword="false"/>.
        /// </returns>
        public bool CanExecute(object parameter)
        {
            // The argument is cast to T. A value of another type throws InvalidCastException, and
            // null throws when T is a non-nullable value type. After the cast, the T overload is
            // the better match, so this call does not recurse.
            return CanExecute((T)parameter);
        }

        /// <summary>
        /// Executes the <see cref="RelayCommand&lt;T&gt;"/> on the current command target.
        /// </summary>
        /// <param name="parameter">
        /// Data used by the command.  If the command does not require data to be passed, this object can be set to <see langword="null" />.
        /// </param>
        public void Execute(object parameter)
        {
            // Same cast rules as CanExecute.
            Execute((T)parameter);
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(T parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// Internal terminology issue
        /// Used terminology: just register for this event to get it ;)
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Changes in the predicate's result surface only when CommandManager raises
            // RequerySuggested.
            add { System.Windows.Input.CommandManager.RequerySuggested += value; }
            remove { System.Windows.Input.CommandManager.RequerySuggested -= value; }
        }

        public void Execute(T parameter)
        {
            _execute(parameter);
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// The only property here that raises PropertyChanged. The command logic never reads it.
        /// </summary>
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                NotifyPropertyChanged("Text");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Declared internal, so derived classes outside this assembly cannot override it.
        /// </summary>
        internal virtual void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion // INotifyPropertyChanged Members
    }
}
