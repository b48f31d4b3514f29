/*
 * Backs a small dialog that asks for one integer under a given header, with Number holding the
 * bound value. OK sets DialogResult to true and Cancel sets it to false, each before closing. Both
 * commands are built in the constructor and can always execute.
 */
using Common.UI.MVVM;
using System.Windows.Input;

namespace Common.UI.ViewModels
{
	public class NumberSelectorViewModel : ViewModelBase
	{
		public NumberSelectorViewModel(string dialogHeader)
		{
			OkCommand = new RelayCommand(Ok_Executed, Ok_CanExecute);
			CancelCommand = new RelayCommand(Cancel_Executed, Cancel_CanExecute);
			DialogHeader = dialogHeader;
		}

		public ICommand OkCommand { get; }
		public ICommand CancelCommand { get; }
		public string DialogHeader { get;  }

		private int _number;
		public int Number
		{
			get
			{
				return _number;
			}
			set
			{
				_number = value;
				OnPropertyChanged(nameof(Number));
			}
		}

		private void Ok_Executed(object parameter)
		{
			DialogResult = true;
			Close();
		}
		public bool Ok_CanExecute(object parameter)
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
