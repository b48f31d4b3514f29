/*
 * Holds a header text and an observable list of custom field wrappers for binding, and raises a
 * property change when either is replaced. Items added to or removed from the list notify through
 * the collection itself, not through CustomFields.
 */
using System.Collections.ObjectModel;
using Common.UI.MVVM;
using NormeRa.ViewModels.Wrappers;

namespace NormeRa.ViewModels.OrderSettings.TransactionEditor
{
  public class CustomFieldEditorViewModel : ViewModelBase
  {
    public CustomFieldEditorViewModel()
    {
      CustomFields = new ObservableCollection<CustomFieldWrapper>();
    }

    private string _header;

    public string Header
    {
      get => _header;
      set
      {
        _header = value;
        OnPropertyChanged(nameof(Header));
      }
    }

    ObservableCollection<CustomFieldWrapper> _customFields;

    public ObservableCollection<CustomFieldWrapper> CustomFields
    {
      get => _customFields;
      set
      {
        _customFields = value;
        OnPropertyChanged(nameof(CustomFields));
      }
    }
  }
}
