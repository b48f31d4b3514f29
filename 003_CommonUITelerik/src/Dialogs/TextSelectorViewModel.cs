/*
 * Minimal dialog view model with OK and Cancel commands; each command sets DialogResult to true or
 * false and then calls Close.
 */
using Common.UITelerik.Classes;
using Common.UITelerik.Interfaces;
using Telerik.Windows.Controls;

namespace Common.UITelerik.Dialogs
{
    public class TextSelectorViewModel : ViewModelBaseExtension
    {
        public DelegateCommand OkCommand { get; }
        
        public DelegateCommand CancelCommand { get; }

        public string DialogHeader { get; }

        public TextSelectorViewModel( string dialogHeader) : 
            base()
        {
            OkCommand = new DelegateCommand(Ok_Executed, Ok_CanExecute);
            CancelCommand = new DelegateCommand(Cancel_Executed, Cancel_CanExecute);
            
            DialogHeader = dialogHeader;
        }
        private void Ok_Executed(object parameter)
        {
            // DialogResult is set before Close, so the result is already in place when closing
            // starts.
            DialogResult = true;
            Close();
        }
        
        /// <summary>
        /// Virtual, so a subclass can override it to gate the OK command; the base always returns
        /// true.
        /// </summary>
        public virtual bool Ok_CanExecute(object parameter)
        {
            return true;
        }

        private void Cancel_Executed(object parameter)
        {
            DialogResult = false;
            Close();
        }
        
        public bool Cancel_CanExecute(object parameter)
        {
            return true;
        }
    }
}
