/*
 * Edits one price list: its name, its active flag, its semicolon-separated fusion catalogue ids
 * and a collection of price view models, which can be filled from an Excel sheet. Removals from
 * Prices are recorded so that EndEdit can delete their entities. EndEdit then copies every field
 * into the PriceList entity, creating the entity when the list is new. The Excel import asks for
 * three column letters and the first data row, then adds or updates prices by order code. It
 * collects per-row errors and shows them in one dialog at the end.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using Common.UI.Windows;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.PelviVan.Data;
using NormeRa.FusionDecoder;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using OfficeOpenXml;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.SettingViewModels.PriceLists
{
    public class PriceListViewModel : ViewModelBase
    {
        private string _name;
        private ObservableCollection<PriceViewModel> _prices;
        private ICommand _importFromExcelCommand;
        private bool _isActive = true;
        private string _fusionCatalogueIds;
        /// <summary>
        /// Holds prices removed from the collection since the last EndEdit; EndEdit deletes their
        /// stored entities and then empties this list.
        /// </summary>
        private readonly List<PriceViewModel> _removedPrices = new List<PriceViewModel>();

        public PriceListViewModel()
        {
            Name = string.Empty;
            IsActive = true;
            Prices = new ObservableCollection<PriceViewModel>();
            FusionCatalogueIds = string.Empty;
        }

        public PriceListViewModel(PriceList priceList)
        {
            PriceList = priceList;
            Name = priceList.Name ?? string.Empty;
            IsActive = priceList.IsActive;
            Prices = new ObservableCollection<PriceViewModel>(priceList.Prices.OrderBy(o => o.OrderCode).Select(o => new PriceViewModel(o)));
            // Catalogue ids are joined with semicolons, so ids 12 and 40 give "12;40", the same
            // form that EndEdit splits.
            string fusionCatalogueIdsString = ";";
            FusionCatalogueIds = string.Join(fusionCatalogueIdsString, priceList.FusionCatalogues?.Select(c => c.FusionId.ToString()));
        }

        public PriceList PriceList { get; private set; }

        public ObservableCollection<PriceViewModel> Prices
        {
            get { return _prices; }
            set
            {
                // The handler moves from the old collection to the new one, so only the collection
                // currently held is tracked.
                if (Prices != null)
                    Prices.CollectionChanged -= Prices_CollectionChanged;
                _prices = value;
                if (Prices != null)
                    Prices.CollectionChanged += Prices_CollectionChanged;
                OnPropertyChanged("Prices");
            }
        }

        private void Prices_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Remove actions are recorded. A Clear raises Reset and adds nothing, and
            // replacing the collection through the setter records nothing either.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                _removedPrices.AddRange(e.OldItems.OfType<PriceViewModel>());
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                OnPropertyChanged("IsActive");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public string FusionCatalogueIds
        {
            get { return _fusionCatalogueIds; }
            set
            {
                _fusionCatalogueIds = value;
                OnPropertyChanged("FusionCatalogueIds");
            }
        }

        public void EndEdit(ISalesDataContext context)
        {
            // A new list gets its entity here; the lines below dereference PriceList, so this step
            // must come first.
            if (PriceList == null)
            {
                PriceList = new PriceList();
                PriceList.Id = Guid.NewGuid();
            }
            PriceList.Name = Name;
            PriceList.IsActive = IsActive;

            // Each piece must equal a FusionId's ToString exactly: "12;40" selects 12 and 40,
            // while "12; 40" selects only 12. An empty string yields one empty piece and selects
            // nothing.
            var fustionCataloguesArray = FusionCatalogueIds.Trim().Split(';').ToList();
            var fusionCatalogues = context.GetQuery<FusionCatalogue>().Where(o => fustionCataloguesArray.Contains(o.FusionId.ToString())).ToList();
            // The links are replaced as a whole, and ids with no matching catalogue are dropped.
            this.PriceList.FusionCatalogues.Clear();
            foreach (var fusionCatalogue in fusionCatalogues)
            {
                this.PriceList.FusionCatalogues.Add(fusionCatalogue);
            }
            // Prices that never had an entity need no deletion, and detached entities are not
            // tracked by the context, so only attached entities are deleted.
            foreach (PriceViewModel deletedPrice in _removedPrices.Where(p => p.Price != null))
            {
                if (deletedPrice.Price.EntityState != System.Data.Entity.EntityState.Detached)
                    context.DeleteObject(deletedPrice.Price);
            }
            // The list is cleared so that a later EndEdit does not delete the same entities again.
            _removedPrices.Clear();
            // Each remaining price writes its fields to its entity, creating one if needed, and
            // that entity is added to the list's Prices.
            foreach (PriceViewModel priceViewModel in Prices)
            {
                priceViewModel.EndEdit();
                PriceList.Prices.Add(priceViewModel.Price);
            }
        }

        public ICommand ImportFromExcelCommand
        {
            get { return _importFromExcelCommand ?? (_importFromExcelCommand = new RelayCommand(ImportFromExcelCommandExecuted, ImportFromExcelCommandCanExecute)); }
        }

        private static int ToColumnIndex(char letter)
        {
            // Maps a column letter to a 1-based column number regardless of case: 'c' becomes 'C',
            // and 67 - 65 + 1 = 3. Characters outside A to Z give numbers outside 1 to 26, which
            // AskForColumnLetter rejects.
            return char.ToUpperInvariant(letter) - 'A' + 1;
        }

        private void ImportFromExcelCommandExecuted(object param)
        {
            var chooser = Services.Get<IFileChooser>();
            string fileName = chooser.ChooseFile("Excel Documents|*.xlsx|All Files (*.*)|*.*");
            // A cancelled chooser or a missing file ends the import with no change.
            if (fileName == null || !File.Exists(fileName))
                return;
            // The workbook is opened from a copy in the temp folder with an .xlsx extension, not
            // from the chosen file.
            string tempPath = Path.GetTempFileName() + ".xlsx";
            File.Copy(fileName, tempPath, true);
            using (var package = new ExcelPackage(new FileInfo(tempPath)))
            {
                var sheet = package.Workbook.Worksheets[1];
                string questionPrices = LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabPriceLists.WhichColumnContainsOrderCodes", "Text", "Which column contains order codes?");
                // Each prompt returns null on cancel or on invalid input, and that ends the import
                // before any row is read.
                string orderCodesColumnString = AskForColumnLetter(questionPrices);
                if (orderCodesColumnString == null)
                    return;
                string questionOrderCodes = LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabPriceLists.WhichColumnContainsVATlessPrices", "Text", "Which column contains prices (without VAT)?");
                string pricesColumnString = AskForColumnLetter(questionOrderCodes);
                if (pricesColumnString == null)
                    return;
                string pricesUnitColumnString = AskForColumnLetter(LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabPriceLists.WhichColumnContainsPriceUnits", "Text", "Which column contains price units?"));
                if (pricesUnitColumnString == null)
                    return;
                string questionPriceRow = LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabPriceLists.WhichRowIsTheFirstThatContainsPrices", "Text", "Which row is the first that contains prices?");
                int firstRowWithPrices = AskForRowNumber(questionPriceRow);
                // AskForRowNumber gives 0 on cancel or on unparsable text; zero and negative row
                // numbers also abort the import.
                if (firstRowWithPrices <= 0)
                    return;
                int orderCodesColumn = ToColumnIndex(orderCodesColumnString[0]);
                int pricesColumn = ToColumnIndex(pricesColumnString[0]);
                int pricesUnitColumn = ToColumnIndex(pricesUnitColumnString[0]);

                List<string> errors = new List<string>();
                string ErrorMessage = LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabPriceLists.ErrorInvalidPriceUnit", "Text", "Error importing price on row {0} - invalid price unit {1}");
                string ErrorOrderCode = LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabPriceLists.ErrorEmptyOrderCode", "Text", "Error importing price on row {0} - empty order code");
                string ErrorPrice = LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabPriceLists.ErrorEmptyPrice", "Text", "Error importing price on row {0} - empty price");
                int lastRowIndex = sheet.Dimension.Start.Row;
                string[] m2_xy_codes = new string[] { "34917MASSL", "34918MASSL", "34919MASSL" };
                string[] m2_yz_codes = new string[] { "34917VIILUL", "34918VIILUL", "34919VIILUL" };

                // Rows run from the given first row to the last row of the sheet's used range,
                // inclusive.
                for (int i = firstRowWithPrices; i <= sheet.Dimension.End.Row; i++)
                {
                    string orderCode = Convert.ToString(sheet.Cells[i, orderCodesColumn].Value);
                    string priceNoVatString = Convert.ToString(sheet.Cells[i, pricesColumn].Value);
                    string priceUnit = Convert.ToString(sheet.Cells[i, pricesUnitColumn].Value);
                    double priceNoVat = FusionOrder.StringToDouble(priceNoVatString.ToString());
                    // A row that is empty in all three columns is skipped without an error.
                    if (string.IsNullOrWhiteSpace(orderCode) && string.IsNullOrWhiteSpace(priceNoVatString) && string.IsNullOrWhiteSpace(priceUnit))
                        continue;
                    // An m2 unit, in any case and with surrounding spaces, becomes xy or yz. Codes
                    // in the second list give yz, and all other codes give xy. For example, unit "
                    // M2 " with a code in neither list is imported as xy.
                    if (priceUnit.Trim().ToLower() == "m2")
                    {
                        if (m2_xy_codes.Contains(orderCode))
                            priceUnit = "xy";
                        else if (m2_yz_codes.Contains(orderCode))
                            priceUnit = "yz";
                        else
                            priceUnit = "xy";//if no code, xy is most common
                    }
                    // A null from FromExcelString marks an unknown unit, and the row is reported
                    // and skipped. The unit is checked before the order code and the price, so a
                    // row with an unknown unit and an empty order code reports only the unit.
                    PriceUnitType? priceUnitType = PriceUnitType.FromExcelString(priceUnit);
                    if (priceUnitType == null)
                    {
                        errors.Add(ErrorMessage.FormatEx(i, priceUnit));
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(orderCode))
                    {
                        errors.Add(ErrorOrderCode.FormatEx(i));
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(priceNoVatString))
                    {
                        errors.Add(ErrorPrice.FormatEx(i));
                        continue;
                    }
                    // The first existing price with exactly the same order code, compared
                    // case-sensitively, is updated in place. Otherwise a new price is appended, so
                    // a second import of the same sheet updates prices rather than adding them
                    // again.
                    var priceViewModel = Prices.FirstOrDefault(o => o.OrderCode == orderCode);
                    if (priceViewModel == null)
                    {
                        priceViewModel = new PriceViewModel { OrderCode = orderCode };
                        Prices.Add(priceViewModel);
                    }
                    priceViewModel.PriceNoVat = priceNoVat;
                    priceViewModel.PriceUnitType = priceUnitType.Value;
                }
                // Errors are shown only after every row is processed, so valid rows are imported
                // even when other rows fail.
                if (errors.Any())
                {
                    string ImportErrors = LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabPriceLists.ImportErrors", "Text", "Some errors occurred during import");
                    // Each message is wrapped so that the selector can show it through the Value
                    // property named in the column list.
                    Services.Get<IObjectSelector>().Show(null, errors.Select(o => new StringWrapper(o)), new[] { "Value" }, null, true, false, ImportErrors);
                }
            }
        }


        private class StringWrapper
        {
            public StringWrapper(string val)
            {
                Value = val;
            }

            public string Value { get; set; }
        }

        /// <summary>
        /// Returns the typed text, or null when the prompt is cancelled or the text is not exactly
        /// one letter from A to Z.
        /// </summary>
        private static string AskForColumnLetter(string questionPrices)
        {
            string lettersString = Services.Get<IDialog>().ShowPromptDialog(questionPrices, "");
            if (lettersString == null)
                return null;
            // Multi-letter columns such as "AA" fail the length check, and digits or symbols fall
            // outside 1 to 26. Both cases show an error and return null, which the caller treats
            // like cancel.
            if (lettersString.Length != 1 || ToColumnIndex(lettersString[0]) < 1 || ToColumnIndex(lettersString[0]) > 26)
            {
                string ErrorColumn = LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabPriceLists.ErrorOnlySingleLetterColumnsSupported", "Text", "Only single-letter columns are supported");
                Services.Get<IMessage>().ShowDialog(ErrorColumn, MessageType.Error);
                return null;
            }
            return lettersString;
        }

        /// <summary>
        /// Returns the parsed row number, or 0 on cancel or on text that is not an integer.
        /// Negative numbers pass through, and the caller rejects them.
        /// </summary>
        private static int AskForRowNumber(string questionPrices)
        {
            string rowString = Services.Get<IDialog>().ShowPromptDialog(questionPrices, "");
            if (rowString == null)
                return 0;
            int row;
            if (!int.TryParse(rowString, out row))
            {
                string ErrorRowNumber = LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabPriceLists.ErrorInvalidRowNumber", "Text", "Invalid row number");
                Services.Get<IMessage>().ShowDialog(ErrorRowNumber, MessageType.Error);
                return 0;
            }
            return row;
        }

        private bool ImportFromExcelCommandCanExecute(object param) { return true; }
    }
}
