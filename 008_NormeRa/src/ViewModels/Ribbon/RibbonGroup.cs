/*
 * Holds one ribbon group for binding: a header, a list of arbitrary item objects and a visibility
 * flag that starts as true.
 */
using System.Collections.ObjectModel;
using Common.UI.MVVM;

namespace NormeRa.ViewModels.Ribbon
{
	public class RibbonGroup : ViewModelBase
	{
		private string _header;
	
		private ObservableCollection<object> _items;

		private bool _isVisible = true;

		public string Header
		{
			get { return _header; }
			set
			{
				_header = value;
				OnPropertyChanged("Header");
			}
		}

		public ObservableCollection<object> Items
		{
			get { return _items; }
			// Replacing the whole list raises a change; Items stays null until something assigns
			// it.
			set
			{
				_items = value;
				OnPropertyChanged("Items");
			}
		}

		public bool IsVisible
		{
			get { return _isVisible; }
			set
			{
				_isVisible = value;
				this.OnPropertyChanged("IsVisible");
			}
		}
	}
}
