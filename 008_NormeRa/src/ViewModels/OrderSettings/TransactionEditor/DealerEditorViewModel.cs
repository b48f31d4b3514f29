/*
 * Edits a dealer through a detached copy of its data. Init copies the dealer's address and contact
 * fields into this view model's own properties, and bindings change only those copies. Save writes
 * the copies back onto the dealer, saves the context and closes. Cancel closes without writing
 * anything back.
 */
using System;
using System.Windows.Input;
using Common.UI.MVVM;
using NormeRa.PelviVan.Data;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.OrderSettings.TransactionEditor
{
  public class DealerEditorViewModel : ViewModelBase
  {
    private readonly Dealer _dealer;
    private readonly ISalesDataContext _context;

    public DealerEditorViewModel(Dealer dealer, ISalesDataContext context)
    {
      if (dealer == null)
      {
        throw new ArgumentNullException(nameof(dealer));
      }
      if (context == null)
      {
        throw new ArgumentNullException(nameof(context));
      }
      _dealer = dealer;
      _context = context;

      Init();
    }

    public override string Display
    {
      get
      {
        // The label is read from the localization dictionary, with "Dealer" as the fallback text.
        // A null, empty or whitespace-only name leaves the label bare; otherwise name "Nord" gives
        // "Dealer – Nord".
        var display = LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionView.TabGeneral.Dealer", "Text", "Dealer");
        if (!string.IsNullOrWhiteSpace(_dealer.Name))
        {
          display += " – " + _dealer.Name;
        }

        return display;
      }
    }

    private void Init()
    {
      // A new Address object receives a copy of the dealer's address data, so edits to the bound
      // address leave the dealer's own address untouched until Save.
      Address = new Address();
      Address.CopyDataFrom(_dealer.Address);

      Email = _dealer.Email;
      Name = _dealer.Name;
      Phone = _dealer.Phone;
      VatNum = _dealer.VatNum;
      Fax = _dealer.Fax;
    }

    public string Fax
    {
      get => _fax;
      set
      {
        _fax = value;
        OnPropertyChanged(nameof(Fax));
      }
    }

    public string VatNum
    {
      get => _vatNum;
      set
      {
        _vatNum = value;
        OnPropertyChanged(nameof(VatNum));
      }
    }

    public string Phone
    {
      get => _phone;
      set
      {
        _phone = value;
        OnPropertyChanged(nameof(Phone));
      }
    }

    public string Name
    {
      get => _name;
      set
      {
        _name = value;
        OnPropertyChanged(nameof(Name));
      }
    }

    public string Email
    {
      get => _email;
      set
      {
        _email = value;
        OnPropertyChanged(nameof(Email));
      }
    }

    public Address Address
    {
      get => _address;
      set
      {
        _address = value;
        OnPropertyChanged(nameof(Address));
      }
    }

    public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(
      CancelCommandExecuted,
      p => true));

    private void CancelCommandExecuted(object param)
    {
      Close();
    }

    public ICommand SaveCommand => _saveCommand ??
                                   (_saveCommand = new RelayCommand(SaveCommandExecuted, SaveCommandCanExecute));

    private void SaveCommandExecuted(object param)
    {
      // Reverses the copying done in Init. The edited data is copied into the dealer's existing
      // Address object rather than replacing that object.
      _dealer.Address.CopyDataFrom(Address);

      _dealer.Email = Email;
      _dealer.Name = Name;
      _dealer.Phone = Phone;
      _dealer.VatNum = VatNum;
      _dealer.Fax = Fax;

      // Changes are saved before the dialog closes. If SaveChanges throws, Close is not reached,
      // and the dealer object still holds the new values in memory.
      _context.SaveChanges();
      Close();
    }

    private bool SaveCommandCanExecute(object param)
    {
      return true;
    }

    private ICommand _cancelCommand;
    private ICommand _saveCommand;
    private Address _address;
    private string _email;
    private string _name;
    private string _phone;
    private string _vatNum;
    private string _fax;
  }
}
