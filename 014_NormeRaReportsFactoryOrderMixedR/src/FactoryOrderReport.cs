/*
 * Builds a factory order report from a cached transaction. The printed units of the transaction,
 * or of every child of its union, are filtered by the fusion catalogues selected in the settings.
 * They are then turned into rows, merged when identical and handed to the RDLC layout as the
 * "Rows" data set. The calls must come in order: Initialize creates and loads the settings, and
 * CacheData fetches the transaction and builds the string template. Only after both can
 * ResolveDataSets and GetReportStream use that state. The template supplies the user, a delivery
 * week and a delivery address chosen by a setting.
 */
using Common.Utils;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.Reporting;
using NormeRa.Reporting.RdlcReports;
using Microsoft.Reporting.WinForms;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System;
using Tomers.WPF.Localization;

namespace NormeRa.Reports.FactoryOrder.MixedReports
{
    /// <summary>
    /// Exported through MEF under two contracts, as a report and as a data set resolver.
    /// </summary>
    [Export(typeof(IReport))]
  [Export(typeof(IReportDataSourceResolver))]
  public class FactoryOrderReport : RdlcReportBase
  {
    /// <summary>
    /// Built in CreateStringTemplate and applied to the layout in GetReportStream.
    /// </summary>
    private StringTemplate _stringTemplate;
    /// <summary>
    /// Set by CacheData; every method that reads it must run after that call.
    /// </summary>
    private TransactionData _transactionData;
    /// <summary>
    /// Created in Initialize; the Settings property returns this same object.
    /// </summary>
    private FactoryOrderReportSettings _settings;

    /// <summary>
    /// Relies on Initialize and CacheData having run. The structure-number lookup built first
    /// throws ArgumentException if two entries share a Number.
    /// </summary>
    public override Dictionary<string, object> ResolveDataSets(
      IList<string> dataSetNames,
      INormeRaDataProvider dataProvider,
      Dictionary<string, object> parameters)
    {
      // Get structure numbers names dictionary
      Dictionary<int, string> structureNumbersNames = _transactionData.Transaction.TransactionSettingsSnapshot.StructureNumbers.Select(o => new { o.Number, o.Name }).ToDictionary(o => o.Number, o => o.Name);
      // For a union, each child is preloaded one by one; otherwise the transaction itself is
      // preloaded, before any units are read below.
      if (_transactionData.Transaction.TransactionUnion != null)
      {
        foreach (Transaction transaction1 in _transactionData.Transaction.TransactionUnion.CalculatedChildren)
          transaction1.Preload();
      }
      else
      {
        _transactionData.Transaction.Preload();
      }

      // Handpick all units
      List<Unit> unitList = _transactionData.Transaction.TransactionUnion == null ? _transactionData.Transaction.Unit.Where(o => o.CalculatedPrinted).ToList() : _transactionData.Transaction.TransactionUnion.CalculatedChildren.SelectMany(o => o.Unit).Where(o => o.CalculatedPrinted).ToList();

      // Get users designated fusion catalogues
      var fcToInclude = ((FactoryOrderReportSettings)this.Settings).FusionCataloguesToInclude.ActualValues.Select(o => o.Key).ToList();
      // Selected Ids come from ActualValues, but names come from PossibleValues, with leading and
      // trailing warning signs and spaces trimmed; for example "⚠ Doors " becomes "Doors".
      Dictionary<int, string> fusionCatalogueDict = ((FactoryOrderReportSettings)this.Settings).FusionCataloguesToInclude.PossibleValues.ToDictionary(o => o.Key, o => o.Value.Trim('⚠', ' '));

      // Craft the productionlist
      Dictionary<string, object> dictionary = new Dictionary<string, object>();
      // The units whose catalogue is selected each become one row. Rows with equal grouping
      // strings are grouped, and each group is merged into its first row. The result is sorted by
      // unit name and passed to FlattenMany with a child selector. The grouping string leaves out
      // a row's own Amount, so rows that differ only in quantity merge.
      List<FactoryOrderReportRow> rows = HierarchyHelper.FlattenMany<FactoryOrderReportRow>(
        unitList
          .Where(o => FactoryOrderReport.IncludeUnit(o, fcToInclude))
          .Select(unit => this.CreateRowFromUnit(structureNumbersNames, fusionCatalogueDict, unit))
          .Where(row => row != null)
          .ToList()
          .GroupBy(o => o.GetGroupingString())
          .ToList()
          .Select(o =>
          {
            FactoryOrderReportRow first = o.First();
            // The first row takes the group's total, and its children are scaled by that total
            // divided by the first row's Amount, using integer division. Example: three rows of
            // Amount 2 give a total of 6 and a factor of 3, so a child of Amount 1 becomes 3. A
            // first Amount of 0 throws DivideByZeroException.
            int num1 = o.Sum(o2 => o2.Amount);
            int num2 = first.Amount;
            int factor = num1 / num2;
            first.Amount = num1;
            foreach (FactoryOrderReportRow child in first.Children)
              child.Amount *= factor;
            return first;
          })
          .OrderBy(o => o.UnitName)
          .ToList(),
        (Func<FactoryOrderReportRow, IEnumerable<FactoryOrderReportRow>>)
        (o =>
        {
          List<FactoryOrderReportRow> orderReportRowList = new List<FactoryOrderReportRow>();
          // Before being returned, each child gets Padding 10 and copies its parent's Category.
          // They are returned in a new list rather than as the parent's own Children object.
          o.Children.ForEach((Action<FactoryOrderReportRow>) (c =>
          {
            c.Padding = 10;
            c.Category = o.Category;
          }));
          orderReportRowList.AddRange((IEnumerable<FactoryOrderReportRow>) o.Children);
          return (IEnumerable<FactoryOrderReportRow>) orderReportRowList;
        })).ToList();
      // Rows with a null GroupName are left out. The stored value is a deferred Where over the
      // already built list, so it is evaluated when the report reads it.
      dictionary.Add("Rows", (object)rows.Where(o => o.GroupName != null));
      return dictionary;
    }

        /// <summary>
        /// The group Id is the catalogue Id as text. The category is the structure number's name,
        /// or, when no name exists, the number formatted in the current culture (120 gives "120").
        /// The group name prefers the trimmed fusion catalogue name over the catalogue's own name.
        /// </summary>
        private FactoryOrderReportRow CreateRowFromUnit(Dictionary<int, string> structureNumbersNames, Dictionary<int, string> fusionCatalogueNames, Unit unit)
        {
            string groupId = unit.Catalogue.Id.ToString();
            string category = structureNumbersNames.ContainsKey(unit.StructureNumber) ? structureNumbersNames[unit.StructureNumber] : unit.StructureNumber.ToString((IFormatProvider)CultureInfo.CurrentCulture);
            var groupName = fusionCatalogueNames.ContainsKey(unit.Catalogue.Id) ? fusionCatalogueNames[unit.Catalogue.Id] : unit.Catalogue.Name;
            return new FactoryOrderReportRow(groupName, groupId, category, unit);
        }

    /// <summary>
    /// A unit is kept only when its catalogue Id is among the selected ones and it is not a graphic
    /// item; an empty selection keeps no units.
    /// </summary>
    private static bool IncludeUnit(Unit unit, List<int> fusionCataloguesToInclude)
    {
      if (!fusionCataloguesToInclude.Contains(unit.Catalogue.Id))
        return false;
      return !unit.IsGraphicItem;
    }

    public override string RdlcName
    {
      get
      {
        return "FactoryOrderReport";
      }
    }

    public override Guid ReportGuid
    {
      get
      {
        // A new Guid is built on each call, always with the same value; both the settings and the
        // string template are keyed by it.
        return new Guid("5cb38045-8cb7-4a9b-8ce1-a81b6ef25b32");
      }
    }

    public override bool IsLicensed
    {
      get
      {
        return true;
      }
    }

    public override bool ShowInUserInterface
    {
      get
      {
        return true;
      }
    }

    public override string Title => LanguageDictionary.Current.Translate<string>("Loc.Reports.FactoryOrder.Title", "Report", "Tilausraportti");

    /// <summary>
    /// Must run before anything reads Settings, because _settings is null until here. The settings
    /// are created over the fusion catalogue query and then loaded through the report manager.
    /// </summary>
    public override void Initialize(INormeRaDataProvider dataProvider)
    {
      this._settings = new FactoryOrderReportSettings(this.ReportGuid, dataProvider.Context.GetQuery<FusionCatalogue>());
      this.Settings.Load(dataProvider.ReportManager);
    }

    /// <summary>
    /// Returns an empty sequence, so the report passes no parameters.
    /// </summary>
    public override IEnumerable<ReportParameter> GetParameters()
    {
      yield break;
    }

    public override Stream GetReportStream()
    {
      return this.GetReportStream(this.RdlcName);
    }

    public override Stream GetReportStream(string report)
    {
      // Looks up the named layout through ReportProcessor in this report's assembly, then
      // processes it with the template built by CacheData.
      return ReportProcessor.ProcessReportFromStream(ReportProcessor.GetReportStream(this.GetType().Assembly, report), this._stringTemplate);
    }

    public override IEnumerable<string> GetSubreports()
    {
      yield break;
    }

    public override bool CacheData(INormeRaDataProvider dataProvider)
    {
      // The transaction must be stored before CreateStringTemplate runs, since that method reads
      // it.
      this._transactionData = dataProvider.GetOneTransaction(true, true);
      this.CreateStringTemplate(dataProvider);
      return true;
    }

    public override bool CanShowReport(INormeRaDataProvider dataProvider, out string message)
    {
      // The report never refuses to show and gives no message.
      message = (string) null;
      return true;
    }

        private void CreateStringTemplate(INormeRaDataProvider dataProvider)
        {
            List<GeneralText> list = dataProvider.Context.GeneralTextRepository.GetGeneralTexts(GeneralTextScope.Transaction).ToList<GeneralText>();
            User user1 = dataProvider.GetUser();
            // The user is fetched again by Id from the context query; Single throws unless exactly
            // one row matches.
            User user2 = dataProvider.Context.GetQuery<User>().Single<User>((System.Linq.Expressions.Expression<Func<User, bool>>)(o => o.Id == user1.Id));
            StringTemplate stringTemplate = this._transactionData.Transaction.CreateReportStringTemplate(list, this.ReportGuid);
            stringTemplate.AddVariable("u", (object)user2);
            // General text number 20 supplies the delivery value. A date becomes the week number
            // and year from TimeTools, while a missing text or one without a date shows "-".
            GeneralTextValue generalTextValue = this._transactionData.Transaction.GeneralTexts.FirstOrDefault<GeneralTextValue>((Func<GeneralTextValue, bool>)(o => o.GeneralText.Number == 20));
            if (generalTextValue == null)
                stringTemplate.AddVariable("delivery", (object)"-");
            else if (generalTextValue.AsDateValue.HasValue)
            {
                DateTime date = generalTextValue.AsDateValue.Value;
                stringTemplate.AddVariable("delivery", (object)TimeTools.GetWeekNumberAndYear(date).ToString());
            }
            else
            {
                stringTemplate.AddVariable("delivery", (object)"-");
            }

            FactoryOrderAddress factoryOrderAddress;
            // DefaultValueT is either one of two keys naming a stored address, or else it is
            // parsed as serialized FactoryOrderAddress XML. Text that fails to parse gives an
            // empty address instead of null.
            switch (this._settings.AddressToShow.DefaultValueT)
            {
                case "customer_delivery_address":
                    // FromDbAddress throws if this delivery address is null.
                    factoryOrderAddress = FactoryOrderAddress.FromDbAddress(this._transactionData.Transaction.Customer.DeliveryAddress);
                    break;
                case "reseller_address":
                    factoryOrderAddress = FactoryOrderAddress.FromDbAddress(user2.ResellerAddress);
                    break;
                default:
                    factoryOrderAddress = FactoryOrderAddress.Deserialize(this._settings.AddressToShow.DefaultValueT) ?? new FactoryOrderAddress();
                    break;
            }

            stringTemplate.AddVariable("deliveryAddress", (object)factoryOrderAddress);
            // Stored only after all variables have been added; GetReportStream applies it.
            this._stringTemplate = stringTemplate;
        }

    public override IReportSettingsBase Settings
    {
      get
      {
        return (IReportSettingsBase) this._settings;
      }
    }

    public override int OrderHint
    {
      get
      {
        return 0;
      }
    }

    public override IEnumerable<TransactionReportSetting> TransactionReportSettings
    {
      get
      {
        yield break;
      }
    }

    public override ReportType ReportType
    {
      get
      {
        return ReportType.Overview;
      }
    }

    public override ReportGroup Group
    {
      get
      {
        return WellKnownReportGroups.MiscReports;
      }
    }

    public override void CleanUp()
    {
    }
  }
}
