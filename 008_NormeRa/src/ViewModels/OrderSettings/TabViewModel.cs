/*
 * Base for tab view models that tracks selection and enablement and calls the subclass's
 * OnSelected hook when a tab becomes selected.
 */
using System.Runtime.CompilerServices;
using Common.UI.MVVM;

namespace NormeRa.ViewModels.OrderSettings
{
	public abstract class TabViewModel : ViewModelBase
	{
		private bool _isSelected;
		private bool _isEnabled = true;

		protected abstract void OnSelected();

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				// Assigning the same value returns early, so OnSelected runs only on a
				// false-to-true change.
				if (_isSelected == value)
				{
					return;
				}
				_isSelected = value;
				OnPropertyChanged("IsSelected");
				if (_isSelected)
				{
					OnSelected();
				}
			}
		}

		public bool IsEnabled
		{
			get
			{
				return _isEnabled;
			}
			set
			{
				_isEnabled = value;
				OnPropertyChanged("IsEnabled");
			}
		}
	}
}
