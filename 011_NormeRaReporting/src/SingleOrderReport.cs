/*
 * Builds a single-order report for one transaction and fills the report data sources it binds to.
 * Initialize loads the settings first, because every later step casts Settings to
 * SingleOrderReportSettings. CacheData then loads the transaction and fills ReportDataSourcePool
 * under the transaction id; it also sets StringTemplate, which GetReportStream needs.
 * ResolveDataSets later reads entries back from that pool, and CleanUp empties it again. The
 * static helpers turn the unit tree into flat OrderRowProxy rows, merging units with the same
 * grouping key into one row with summed quantities.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Common.Utils;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.Reporting.Proxies;
using Microsoft.Reporting.WinForms;
using Tomers.WPF.Localization;

namespace NormeRa.Reporting
{
	public abstract class SingleOrderReport : RdlcReports.RdlcReportBase
	{
		/// <summary>
		/// Set only by Initialize and exposed through Settings; it stays null until Initialize has
		/// run.
		/// </summary>
		protected IReportSettingsBase _settings;

		/// <summary>
		/// Called by PopulateReportDataSourcePool only when ShowStructureNumberListings is on;
		/// otherwise an empty list is registered.
		/// </summary>
		protected abstract IEnumerable<TableHelper> GetStructureNumberListings();

		public override bool IsLicensed
		{
			get { return false; }
		}

		public override void Initialize(INormeRaDataProvider dataProvider)
		{
			_settings = LoadSettings(dataProvider);
		}

		/// <summary>
		/// An override must still return a SingleOrderReportSettings, because GetParameters and
		/// PopulateReportDataSourcePool cast Settings to that type and would throw
		/// InvalidCastException otherwise.
		/// </summary>
		protected virtual IReportSettingsBase LoadSettings(INormeRaDataProvider dataProvider)
		{
			var r = new SingleOrderReportSettings(dataProvider, ReportGuid);
			r.Load(dataProvider.ReportManager);
			return r;
		}

		protected SingleOrderReport()
		{
			// Each setting gets a translated display name and a fixed key; the third argument is
			// the fallback text passed to Translate.
			string additionalText1Name = LanguageDictionary.Current.Translate<string>("Loc.Reports.Standard.AdditionalText1", "Text", "Additional text 1 (printed on the first pages after seller details)");
			string additionalText2Name = LanguageDictionary.Current.Translate<string>("Loc.Reports.Standard.AdditionalText2", "Text", "Additional text 2");
			string additionalTextOwnPageName = LanguageDictionary.Current.Translate<string>("Loc.Reports.Standard.AdditionalTextOwnPage", "Text", "Additional text for separate page (printed as the second page of the report)");

			AdditionalText1TransactionSetting = new TransactionReportSetting(additionalText1Name, "additionalText1");
			AdditionalText2TransactionSetting = new TransactionReportSetting(additionalText2Name, "additionalText2");
			AdditionalTextOwnPageTransactionSetting = new TransactionReportSetting(additionalTextOwnPageName, "additionalTextOwnPage");
		}

		public override IEnumerable<ReportParameter> GetParameters()
		{
			// Needs TransactionData to be loaded already; the title is the transaction state's
			// name, upper-cased in the current culture.
			yield return new ReportParameter("ReportTitle", TransactionData.Transaction.State.Name.ToUpper(CultureInfo.CurrentCulture));
			// The boolean default is passed as its ToString text ("True" or "False"), since report
			// parameters are strings here.
			yield return new ReportParameter("ShowCustomerPrices", ((SingleOrderReportSettings)Settings).ShowCustomerPrices.DefaultValueT.ToString());
		}

		public override Stream GetReportStream()
		{
			return GetReportStream("StandardSingleOrderReport");
		}

		public override Stream GetReportStream(string report)
		{
			// StringTemplate is set only by PopulateReportDataSourcePool, so the stream should be
			// requested after CacheData has succeeded.
			return ReportProcessor.ProcessReportFromStream(ReportProcessor.GetReportStream(GetType().Assembly, report), StringTemplate);
		}

		public override IEnumerable<string> GetSubreports()
		{
			yield return "OrderRows";
			yield return "OrderGeneralData";
		}

		protected TransactionData TransactionData { get; set; }

		public override Dictionary<string, object> ResolveDataSets(IList<string> dataSetNames, INormeRaDataProvider dataProvider, Dictionary<string, object> parameters)
		{
			var dsParameters = new Dictionary<string, object>();

			// Reads back entries that PopulateReportDataSourcePool stored under the same
			// transaction id; the two proxies are wrapped in one-element arrays, while OrderGuid
			// was stored as an array already.
			if (TransactionData == null)
			{
				TransactionData = dataProvider.GetOneTransaction(false, true);
			}

			dsParameters.Add("GeneralReportDataProxy", new object[] { ReportDataSourcePool.GetDataSource(TransactionData.Transaction.Id, "GeneralReportDataProxy") });
			dsParameters.Add("OrderGuid", ReportDataSourcePool.GetDataSource(TransactionData.Transaction.Id, "OrderGuid"));
			dsParameters.Add("SingleOrderReportProxy", new object[] { ReportDataSourcePool.GetDataSource(TransactionData.Transaction.Id, "SingleOrderReportProxy") });

			return dsParameters;
		}

		public override bool CacheData(INormeRaDataProvider dataProvider)
		{
			// The first argument is true only for a SpecificPriceReport; with the base ReportType
			// of StandardReport it is false.
			TransactionData = dataProvider.GetOneTransaction(ReportType == ReportType.SpecificPriceReport, true);

			// Returning false here leaves the pool and StringTemplate untouched from any earlier
			// run.
			if (TransactionData == null)
			{
				return false;
			}

			PopulateReportDataSourcePool(dataProvider);

			return true;
		}

		public override bool CanShowReport(INormeRaDataProvider dataProvider, out string message)
		{
			message = null;
			return true;
		}

		/// <summary>
		/// Filter handed to GetTransactionRows; a rejected unit gets no row, but its children are
		/// still walked.
		/// </summary>
		protected virtual bool AcceptUnit(Unit unit)
		{
			return true;
		}

		public override IEnumerable<TransactionReportSetting> TransactionReportSettings
		{
			get
			{
				// Returned in the same order the constructor created them.
				yield return AdditionalText1TransactionSetting;
				yield return AdditionalText2TransactionSetting;
				yield return AdditionalTextOwnPageTransactionSetting;
			}
		}

		public override ReportType ReportType
		{
			get { return ReportType.StandardReport; }
		}

		public TransactionReportSetting AdditionalText1TransactionSetting { get; set; }
		public TransactionReportSetting AdditionalText2TransactionSetting { get; set; }
		public TransactionReportSetting AdditionalTextOwnPageTransactionSetting { get; set; }

		public StringTemplate StringTemplate { get; private set; }

		protected virtual void PopulateReportDataSourcePool(INormeRaDataProvider dataProvider)
		{
			// Cleared first, so entries from an earlier transaction do not survive into this run.
			ReportDataSourcePool.Clear();

			SingleOrderReportSettings le = (SingleOrderReportSettings)Settings;

			var generalDataProxy = new TransactionGeneralDataProxy(TransactionData.Transaction, TransactionData.RoomRowProvider, dataProvider.Context, ReportGuid, dataProvider.GetUser());
			// The show flags come from the settings' default values and are read back from the
			// proxy below to decide which data sources get real content.
			var singleOrderProxy = new SingleOrderReportProxy(ReportGuid.ToString(), TransactionData.Transaction.Id.ToString(), le.ShowProducts.DefaultValueT, le.ShowStructureNumberListings.DefaultValueT, le.ShowDetailedStructure.DefaultValueT, le.ShowIndex.DefaultValueT, TransactionData.Transaction.TransactionNumber, TransactionData.Transaction.Name, TransactionData.Transaction.State.Name, TransactionData.Transaction.Quantity);

			// Kept for GetReportStream, which needs the template when it processes the report
			// definition.
			StringTemplate = generalDataProxy.StringTemplate;

			var allTexts = dataProvider.Context.GeneralTextRepository.GetGeneralTexts(GeneralTextScope.Transaction).ToList();
			var fusionCatalogues = dataProvider.Context.GetQuery<FusionCatalogue>().ToList();

			ReportDataSourcePool.AddOrReplaceDataSource(TransactionData.Transaction.Id, "GeneralReportDataProxy", new GeneralReportDataProxy(TransactionData.Transaction, ReportGuid, allTexts, Services.Get<IPublicSettings>(), Services.Get<Common.UI.ServiceLocator.IMessage>()));
			ReportDataSourcePool.AddOrReplaceDataSource(TransactionData.Transaction.Id, "OrderGeneralDataProxy", generalDataProxy);
			ReportDataSourcePool.AddOrReplaceDataSource(TransactionData.Transaction.Id, "PriceRows", generalDataProxy.PriceRows);
			ReportDataSourcePool.AddOrReplaceDataSource(TransactionData.Transaction.Id, "SingleOrderReportProxy", singleOrderProxy);
			ReportDataSourcePool.AddOrReplaceDataSource(TransactionData.Transaction.Id, "OrderGuid", new GuidWrapper[] { new GuidWrapper(TransactionData.Transaction.Id) });

			// Rows and StructureNumberListings are registered in either branch, with an empty list
			// when disabled, so the report always finds both data sources.
			if (singleOrderProxy.ShowProducts)
			{
				var rows = GetTransactionRows(TransactionData.Transaction, fusionCatalogues, singleOrderProxy.ShowDetailedStructure, le.ShowCustomerPrices.DefaultValueT, AcceptUnit, ShowRowPriceWithoutVat);
				ReportDataSourcePool.AddOrReplaceDataSource(TransactionData.Transaction.Id, "Rows", rows);
			}
			else
			{
				ReportDataSourcePool.AddOrReplaceDataSource(TransactionData.Transaction.Id, "Rows", new List<OrderRowProxy>());
			}

			if (singleOrderProxy.ShowStructureNumberListings)
			{
				ReportDataSourcePool.AddOrReplaceDataSource(TransactionData.Transaction.Id, "StructureNumberListings", GetStructureNumberListings());
			}
			else
			{
				ReportDataSourcePool.AddOrReplaceDataSource(TransactionData.Transaction.Id, "StructureNumberListings", new List<TableHelper>());
			}

			// With ShowRowPriceWithoutVat the total is run through ExcludeVat using the
			// transaction's Vat; the single value is wrapped in a one-element array like the other
			// single-value sources.
			ReportDataSourcePool.AddOrReplaceDataSource(TransactionData.Transaction.Id, "TotalPrice", new DoubleWrapper[] { new DoubleWrapper(ShowRowPriceWithoutVat ? FrontPagePriceGenerator.ExcludeVat(generalDataProxy.TotalPrice, TransactionData.Transaction.Vat) : generalDataProxy.TotalPrice) });
		}

		/// <summary>
		/// Gets the rows which would normally be in the single order report
		/// </summary>
		/// <param name="acceptUnit">Returns the rows for the given unit. If null, all rows are returned</param>
		protected internal static List<OrderRowProxy> GetTransactionRows(Transaction transaction, ICollection<FusionCatalogue> allFusionCatalogues, bool showDetailedStructure, bool showCustomerPrices, Func<Unit, bool> acceptUnit = null, bool showPriceWithoutVat = false)
		{
			var rows = new List<OrderRowProxy>();

			//preload for speed
			transaction.Preload();

			// Starts at level 0 and indent 0 with the transaction's full unit list as allUnits;
			// customer prices take part in grouping only when showCustomerPrices is true.
			FlattenUnits(rows, transaction.GetRootUnitsIsRemovedFlagAdjusted(), 0, showDetailedStructure, 0, transaction.Unit, allFusionCatalogues, Services.Get<IPublicSettings>().ReportUnitDisplayFormat, showCustomerPrices, acceptUnit, showPriceWithoutVat);

			// Every returned row is marked as priced and gets its unit's filtered color names; a
			// unit without a DLTType has none.
			foreach (var row in rows)
			{
				row.Colors.AddRange(row.GetUnit().DLTType?.FilteredColorNames ?? Enumerable.Empty<string>());
				row.HasPrice = true;
			}
			return rows;
		}

		protected virtual bool ShowRowPriceWithoutVat
		{
			get { return false; }
		}

		internal static string GetUnitGroupingString(Unit u, IEnumerable<FusionCatalogue> allFusionCatalogues, bool includeCustomerPriceInGrouping)
		{
			// A unit with children gets a fresh Guid as its key, so it never merges with another
			// unit and always forms a group of its own.
			if (u.Children.Count > 0)
			{
				//let it always be unique if it is a multipart unit - more than one level
				return Guid.NewGuid().ToString();
			}

			// When prices are included, a missing customer price becomes -999 in invariant
			// culture, so all unpriced units share one key part.
			var customerPrice = includeCustomerPriceInGrouping ? u.GetCustomerUnitPriceWithoutSubunits().GetValueOrDefault(-999.0).ToString(CultureInfo.InvariantCulture) : string.Empty;

			// Leaf units merge only when all eight parts match; color entries are sorted first, so
			// the same colors in a different order still give the same key.
			return string.Format("{0};{1};{2};{3};{4};{5};{6};{7}",
				u.OrderCode,
				u.Dimensions,
				u.Description,
				u.DLTType == null ? "" : string.Join(",", u.DLTType.Colors.Select(o => string.Format("{0};{1}", o.Name, o.Type)).OrderBy(o => o)),
				u.Price.Retail,
				u.GetCalculatedPrinted(allFusionCatalogues),
				customerPrice,
			    u.Handedness);
		}

		/// <summary>
		/// Unlike FlattenUnits, this emits a row for every unit in units with no printed check, and
		/// HasPrice simply follows showCustomerPrices.
		/// </summary>
		public static List<OrderRowProxy> GetRows(IEnumerable<Unit> units, string unitDisplayFormat, bool showDetailedStructure, bool showCustomerPrices, bool groupUnits, bool showPriceWithoutVat = false)
		{
			var result = new List<OrderRowProxy>();
			
			foreach (var unit in units)
			{
				result.Add(new OrderRowProxy(unit, unitDisplayFormat, showPriceWithoutVat) { HasPrice = showCustomerPrices });

				if (showDetailedStructure)
				{
					// The recursion returns a flat list of all descendants, so with groupUnits
					// matching rows from different depths can merge into one row.
					var children = GetRows(unit.Children, unitDisplayFormat, true, showCustomerPrices, groupUnits, showPriceWithoutVat);

					if (groupUnits)
						children = GroupRows(children, showCustomerPrices , showPriceWithoutVat);

					result.AddRange(children);
				}
			}
			
			return result;
		}

		/// <summary>
		/// Gets the order rows (flat) for the give units (including children).
		/// </summary>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="unitDisplayFormat"/> is null.</exception>
		/// <param name="result">The result.</param>
		/// <param name="units">The units.</param>
		/// <param name="level">The level.</param>
		/// <param name="showDetailedStructure">If set to <c>true</c> the whole structure is displayed, otherwise only the root units and their extruded or foreign catalogue parts are displayed.</param>
		/// <param name="indentLevel">The indent level.</param>
		/// <param name="allUnits">All units.</param>
		/// <param name="allFusionCatalogues">Fusion Catalogue Parts.</param>
		/// <param name="unitDisplayFormat">Format string for the glass/plate qty display</param>
		/// <param name="includeCustomerPriceInGrouping">If set to <c>true</c> groups will only be created for units with the same customer price.</param>
		/// <param name="acceptUnitFunc">Only units which return true for the given function (if any) are taken over.</param>
		protected internal static void FlattenUnits(List<OrderRowProxy> result, IEnumerable<Unit> units, int level, bool showDetailedStructure, int indentLevel, ICollection<Unit> allUnits, ICollection<FusionCatalogue> allFusionCatalogues, string unitDisplayFormat, bool includeCustomerPriceInGrouping, Func<Unit, bool> acceptUnitFunc = null, bool showPriceWithoutVat = false)
		{
			// The null check runs again on every recursive call; the value is passed down
			// unchanged.
			if (unitDisplayFormat == null)
				throw new ArgumentNullException("unitDisplayFormat");

			// Units are sorted by their padded index before grouping; GroupBy keeps
			// first-appearance order, so the groups stay in index order.
			foreach (var g in units.OrderBy(o => GetValidIndexForSorting(o.Index)).ToList().GroupBy(u => GetUnitGroupingString(u, allFusionCatalogues, includeCustomerPriceInGrouping)).ToList())
			{
				// The first unit of a group supplies the row's fields and is the only one whose
				// children are visited. Any group with more than one member holds only units
				// without Children.
				var unit = g.First();

				var printed = unit.GetCalculatedPrinted(allFusionCatalogues);

				var childIndentLevel = indentLevel;

				// A rejected unit is handled like an unprinted one: it gets no row and no extra
				// indent, but its children are still visited.
				if (acceptUnitFunc != null && !acceptUnitFunc(unit))
				{
					// throw it out if we didn't accept the unit
					printed = false;
				}

				// always build the structure for printed units, but only display them if requested
				if (printed)
				{
					// Root units always get a row; deeper units get one only with
					// showDetailedStructure. Example: indentLevel 2 gives IndentPt 16, and Qty is
					// the sum over the whole group.
					if (level == 0 || showDetailedStructure)
					{
						var row = new OrderRowProxy(unit, unitDisplayFormat, showPriceWithoutVat)
						{
							IndentPt = indentLevel * 8,
							Qty = g.Sum(o => o.Qty),
							CalculatedQty = g.Sum(o => o.CalculatedQty),
							GroupedUnits = new Collection<Unit>(g.ToList())
						};
						result.Add(row);
					}

					// Without the detailed structure, printed extrusions and parts from a
					// catalogue other than the root's still appear, at a fixed 8 pt indent
					// whatever their depth.
					if (!showDetailedStructure)
					{
						//add the units which are extrudes or belong to another catalogue than the root
						if (unit.LinkType == (short)Unit.LinkTypes.Extrude || unit.IsCatalogueDifferentFromRoot())
						{
							var row = new OrderRowProxy(unit, unitDisplayFormat, showPriceWithoutVat)
							{
								IndentPt = 8,
								Qty = g.Sum(o => o.Qty),
								CalculatedQty = g.Sum(o => o.CalculatedQty),
								GroupedUnits = new Collection<Unit>(g.ToList())
							};
							result.Add(row);
						}
					}

					// increase indent level for children
					childIndentLevel++;
				}

				// Children are found by scanning allUnits for a matching Parent.Id. Level always
				// goes up by one, while the indent grows only below printed units, so children of
				// an unprinted unit line up with it.
				var children = allUnits.Where(o => o.Parent != null && o.Parent.Id == unit.Id);
				FlattenUnits(result, children, level + 1, showDetailedStructure, childIndentLevel, allUnits, allFusionCatalogues, unitDisplayFormat, includeCustomerPriceInGrouping, acceptUnitFunc, showPriceWithoutVat);
			}
		}

		private static List<OrderRowProxy> GroupRows(IEnumerable<OrderRowProxy> children, bool includePricesInGrouping, bool showPriceWithoutVat)
		{
			IEnumerable<IGrouping<string, OrderRowProxy>> grouped;

			if (includePricesInGrouping)
			{
				// Both keys cover display, description, handedness and color. The fourth part
				// depends on includePricesInGrouping: when it is true the key uses the per-piece
				// customer price, with -1 standing in when that price is null, otherwise Dimensions.
				grouped = children.GroupBy(o => string.Join("|", o.UnitDisplay, o.Description, o.Handedness, o.Color, o.CustomerPriceWithoutSubunitsPerPiece ?? -1));
			}
			else
			{
				grouped = children.GroupBy(o => string.Join("|", o.UnitDisplay, o.Description, o.Handedness, o.Color, o.Dimensions));
			}

			// Each group becomes one new row built from its first member, with Qty summed.
			// HasPrice and the display format come from that first row, and GroupedUnits lists
			// every member's unit.
			var result = new List<OrderRowProxy>();

			foreach (var group in grouped)
			{
				var ogk = group.First();
				var row = new OrderRowProxy(ogk.GetUnit(), ogk.UnitDisplayFormat, showPriceWithoutVat)
				{
					Qty = group.Sum(o => o.Qty),
					HasPrice = ogk.HasPrice
				};

				row.GroupedUnits = new Collection<Unit>(group.Select(o => o.GetUnit()).ToList());

				result.Add(row);
			}

			return result;
		}

		/// <summary>
		/// Empty segments are dropped and each segment is left-padded with zeros to 10 characters.
		/// For example, "2.9" becomes "0000000002.0000000009" and "2.10" becomes
		/// "0000000002.0000000010", so 2.10 sorts after 2.9. A null index throws
		/// NullReferenceException.
		/// </summary>
		protected static string GetValidIndexForSorting(string weirdIndex)
		{
			return string.Join(".", weirdIndex.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Select(o => o.PadLeft(10, '0')));
		}

        public override IReportSettingsBase Settings
        {
            get { return _settings; }
        }

        public override string RdlcName
        {
            get { return "SingleOrderReport"; }
        }

        public override bool ShowInUserInterface
        {
            get { return true; }
        }

        public override int OrderHint
        {
            get
            {
                return 1;
            }
        }

        public override ReportGroup Group
        {
            get { return WellKnownReportGroups.SingleReports; }
        }

	    /// <summary>
	    /// Drops the cached transaction, template and pool entries, so the next CacheData starts
	    /// from scratch.
	    /// </summary>
	    public override void CleanUp()
		{
			TransactionData = null;
			StringTemplate = null;
			ReportDataSourcePool.Clear();
		}
	}
}
