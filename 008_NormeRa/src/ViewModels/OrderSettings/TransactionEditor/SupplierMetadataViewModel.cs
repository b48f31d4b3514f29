/*
 * Wraps one supplier metadata entry as a grid row. It shortens a value longer than 1000 characters
 * for display, and its command shows the full value in a message dialog.
 */
using System.Windows.Input;
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.OrderSettings.TransactionEditor
{
  public class SupplierMetadataViewModel
  {
    private const int LongValueThreshold = 1000;

    public SupplierMetadataViewModel(SupplierMetadata supplierMetadata)
    {
      SupplierMetadata = supplierMetadata;
    }

    public SupplierMetadata SupplierMetadata { get; set; }

    public string ShortenedValue
    {
      get
      {
        if (!IsLongValue)
        {
          return SupplierMetadata.Value;
        }

        // Cuts at the first space at or after index 1000 and appends "...". For example, a
        // 1500-character value whose first such space is at index 1012 becomes its first 1012
        // characters plus "...". If there is no such space, the value is cut at exactly 1000
        // characters.
        return TruncateAtWord(SupplierMetadata.Value, LongValueThreshold) + "...";
      }
    }

    /// <summary>
    /// Value must not be null here, because its Length is read directly, unlike in TruncateAtWord.
    /// </summary>
    public bool IsLongValue => SupplierMetadata.Value.Length > LongValueThreshold;

    private static string TruncateAtWord(string value, int length)
    {
      if (value == null || value.Length < length)
      {
        return value;
      }

      var iNextSpace = value.IndexOf(" ", length, System.StringComparison.Ordinal);
      if (iNextSpace != -1)
      {
        return value.Substring(0, iNextSpace);
      }

      return value.Substring(0, length);
    }

    public ICommand ShowValueCommand => _showValueCommand ??
                                        (_showValueCommand = new RelayCommand(ShowValueCommandExecuted,
                                          ShowValueCommandCanExecute));

    private void ShowValueCommandExecuted(object param)
    {
      Services.Get<IMessage>().ShowDialog(SupplierMetadata.Value);
    }

    private bool ShowValueCommandCanExecute(object param)
    {
      return true;
    }

    private ICommand _showValueCommand;
  }
}
