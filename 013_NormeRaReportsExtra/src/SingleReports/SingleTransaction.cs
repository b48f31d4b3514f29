/*
 * Builds the price summary, product listings, cover image and two general texts for a
 * single-transaction offer report, and exports it both as a report and as a dataset resolver.
 * PopulateReportDataSourcePool takes the integer part of general text 603 as a version number and
 * calls GetPriceRows. It also calls GetStructureNumberListings and stores the price rows, the
 * listings and general texts 605 and 606 in the shared pool, keyed by transaction id.
 * ResolveDataSets later reads the two general-text entries back from that pool and adds the cover
 * image. GetPriceRows maps the version number to a PriceRowOptions set, or to the legacy layout,
 * and formats every row through CreateExtraSpecificPriceRow. CreateExtraSpecificPriceRow splits a
 * VAT-inclusive total into its VAT and net parts. CanShowReport refuses the report when a
 * mandatory general text is empty or when the version number is 9 to 12.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;

using NormeRa.PelviVan.Data;
using NormeRa.Helpers;
using NormeRa.Pricing;
using NormeRa.Pricing.Database;
using NormeRa.Pricing.ViewModels;
using NormeRa.Reporting;
using NormeRa.Reporting.Proxies;
using NormeRa.Reporting.RdlcReports;

using Tomers.WPF.Localization;

namespace NormeRa.Reports.Extra.SingleReports
{
	/// <summary>
	/// Exported under two MEF contracts, so the class is found both as a report and as a resolver
	/// of its datasets.
	/// </summary>
	[Export(typeof(IReport))]
	[Export(typeof(IReportDataSourceResolver))]
	public class SingleTransaction : SingleOrderReport
	{
		/// <summary>
		/// Returned by ReportGuid. It is also passed to the settings object and used as the prefix
		/// of the structure-number setting key in GetStructureNumberListings.
		/// </summary>
		private static readonly Guid _reportGuid = new Guid("5651a153-4fb1-4c9f-9fd5-3a53a07a6aab");
		/// <summary>
		/// GetExtraFrames keeps only the frame default DLT types with this DLTTypeId.
		/// </summary>
		public const int FramesDltTypeId = 9;

		#region Catalogue structure numbers
		/// <summary>
		/// These numbers choose the listing method in GetStructureNumberListings. Numbers 7, 3, 77,
		/// 33 and 20 list order code plus description, 1 lists frames, and 5 and 15 list doors. Any
		/// other configured number lists distinct DLT entry names.
		/// </summary>
		private const int FramesStructureNumber = 1;
		private const int DoorsStructureNumber = 5;
		private const int SinksStructureNumber = 7;
		private const int MachinesStructureNumber = 3;
		private const int TapStructureNumber = 77;
		private const int BulkDoorsStructureNumber = 15;
		private const int AdditionsStructureNumber = 20;
		private const int FansAndDomes = 33;

		#endregion

		protected NormeRaDataProvider _normeRaDataProvider;

		public override Guid ReportGuid => _reportGuid;

		public SingleTransaction()
		{
			// Replaces the label of the inherited additional-text setting once for each instance.
			AdditionalText1TransactionSetting.Name = "Lisäteksti (tulostuu etusivulle Yhteensä-rivin jälkeen)";
		}

		public override string Title
		{
			get { return "Tarjous"; }
		}

		public override ReportGroup Group
		{
			get { return ExtraReportGroups.Customer; }
		}

		public override bool IsLicensed
		{
			get { return true; }
		}

		/// <summary>
		/// The resource name is resolved by the GetReportStream(string) override against this
		/// assembly.
		/// </summary>
		public override Stream GetReportStream()
		{
			return GetReportStream("SingleTransaction");
		}

		protected override void PopulateReportDataSourcePool(INormeRaDataProvider dataProvider)
		{
			base.PopulateReportDataSourcePool(dataProvider);
			// Stays 0 when general text 603 is absent, has a null value or does not parse. Version
			// 0 falls to the default case of GetOptionsFromReportVersionNumber, which means the
			// legacy layout.
			int kvPriceTypeFrames = 0;
			var valueHelper = TransactionData.Transaction.GeneralTexts
				.FirstOrDefault(o => o.GeneralText.Number == 603);
			if (valueHelper != null && valueHelper.Value != null)
			{
				// Only the part before the first '.' is parsed: "5.00" becomes "5", which gives 5
				// and option set 5. A failed parse sets the out value back to 0.
				int.TryParse(valueHelper.Value.Split(new[] { '.' })[0], out kvPriceTypeFrames);
			}

			var guaranteeText = TransactionData.Transaction.GeneralTexts
					.FirstOrDefault(o => o.GeneralText.Number == 605);

			var deliveryText = TransactionData.Transaction.GeneralTexts
					.FirstOrDefault(o => o.GeneralText.Number == 606);

			// AddOrReplace keys each entry by transaction id and name, so running the population
			// again overwrites earlier results for the same transaction.
			ReportDataSourcePool.AddOrReplaceDataSource(TransactionData.Transaction.Id, "PriceRows",
				GetPriceRows(TransactionData.RoomRowProvider, kvPriceTypeFrames));
			ReportDataSourcePool.AddOrReplaceDataSource(TransactionData.Transaction.Id, "StructureNumberListings",
				GetStructureNumberListings(TransactionData.Transaction, ReportGuid));
			// Stores the whole general-text value object, or null when number 605 or 606 is
			// absent, rather than only its text.
			ReportDataSourcePool.AddOrReplaceDataSource(TransactionData.Transaction.Id, "guaranteeText", guaranteeText);
			ReportDataSourcePool.AddOrReplaceDataSource(TransactionData.Transaction.Id, "deliveryText", deliveryText);
			// The provider is stored only if it is a NormeRaDataProvider; any other type
			// leaves null.
			_normeRaDataProvider = dataProvider as NormeRaDataProvider;
		}

		/// <summary>
		/// Adds three datasets to the base result: a one-item cover image set and the two general
		/// texts pooled by PopulateReportDataSourcePool.
		/// </summary>
		public override Dictionary<string, object> ResolveDataSets(IList<string> dataSetNames, INormeRaDataProvider dataProvider, Dictionary<string, object> parameters)
		{
			var dataSets = base.ResolveDataSets(dataSetNames, dataProvider, parameters);
			// The cast relies on LoadSettings having created a SingleTransactionReportSettings.
			var settings = Settings as SingleTransactionReportSettings;
			byte[] coverImage;
			// The cover image id comes from the setting's default value. The file bytes are read
			// inside a sales data context that is disposed as soon as the read ends.
			var coverImageId = settings.GlobalCoverImageDbFileId.DefaultValueT;
			using (var context = Services.Get<ISalesDataContext>())
			{
				coverImage = context.DbFileRepository.GetFile(coverImageId);
			}
			dataSets.Add("CoverImage", new[] {
				new CoverImageProxy(coverImage, settings.ShowCoverPage.DefaultValueT)
			});
			// Each pooled object is wrapped in a one-element array because a dataset is a
			// collection. A missing general text therefore becomes an array holding null.
			dataSets.Add("guaranteeText", new object[] { ReportDataSourcePool.GetDataSource(TransactionData.Transaction.Id, "guaranteeText") });
			dataSets.Add("deliveryText", new object[] { ReportDataSourcePool.GetDataSource(TransactionData.Transaction.Id, "deliveryText") });
			return dataSets;
		}

		public override bool CanShowReport(INormeRaDataProvider dataProvider, out string message)
		{
			// Reads the transaction from the provider here instead of using TransactionData,
			// because this check runs before the report is populated.
			var transactionData = dataProvider.GetOneTransaction(false, true);
			var settings = Settings as SingleTransactionReportSettings;
			// Each mandatory setting key is a general-text number. The first one with no value or
			// an empty DisplayValue stops the check with a localized message naming that number.
			// SingleOrDefault throws if two values carry the same number.
			foreach (var setting in settings.MandatoryGeneralTextFields.ActualValues)
			{
				var gtNumber = setting.Key;
				var generalTextValue = transactionData.Transaction.GeneralTexts
					.SingleOrDefault(o => o.GeneralText.Number == gtNumber);
				if (generalTextValue == null || string.IsNullOrEmpty(generalTextValue.DisplayValue))
				{
					message = LanguageDictionary.Current.Translate("Loc.Reports.Extra.TilausReport.GeneralTextMissing",
						"Text", "General text number '{0}' must have value before displaying this report");
					message = string.Format(message, setting.Key);
					return false;
				}
			}

			var valueHelper = transactionData.Transaction.GeneralTexts.FirstOrDefault(o => o.GeneralText.Number == 603);
			// Without a value for general text 603 the report is allowed at once, and
			// base.CanShowReport is not called.
			if (valueHelper == null || valueHelper.Value == null)
			{
				message = null;
				return true;
			}

			// The trimmed integer part is compared as a string, so "10.0" gives "10", which is
			// refused. Versions 9 to 12 are exactly the option sets with ShowSeparateRooms set.
			string kvKoodiFrames = valueHelper.Value.Split(new[] { '.' })[0].Trim();
			if (new string[] { "9", "10", "11", "12" }.Contains(kvKoodiFrames))
			{
				message = "'{0}' -raporttia ei voi näyttää yksittäiselle tilaukselle.".FormatEx(valueHelper.Value);
				return false;
			}
			return base.CanShowReport(dataProvider, out message);
		}

		protected override IEnumerable<TableHelper> GetStructureNumberListings()
		{
			return GetStructureNumberListings(TransactionData.Transaction, ReportGuid);
		}

		/// <summary>
		/// Gives the sort key for one header group. It uses the group order of the entry for the
		/// main room, else the order of the first entry that has a group, else int.MaxValue so the
		/// header sorts last. GroupBy never yields an empty group, so the exception only fires on a
		/// direct call with no rows.
		/// </summary>
		private static int GetPriceRowGroupsOrder(IEnumerable<PriceRowGroupViewModel> groupRows, IRoom mainRoom)
		{
			if (groupRows == null || !groupRows.Any())
				throw new InvalidOperationException("Group rows");

			var roomGroupPriceRow = groupRows.FirstOrDefault(o => o.Room == mainRoom);
			if (roomGroupPriceRow != null && roomGroupPriceRow.GroupPriceRow != null && roomGroupPriceRow.GroupPriceRow.Group != null)
				return roomGroupPriceRow.GroupPriceRow.Group.Order;

			foreach (var group in groupRows)
			{
				if (group != null &&
					group.GroupPriceRow != null &&
					group.GroupPriceRow.Group != null)
				{
					return group.GroupPriceRow.Group.Order;
				}
			}
			return int.MaxValue;
		}

		/// <summary>
		/// Turns the version number into options. Unknown numbers select the legacy layout.
		/// </summary>
		internal static List<TableHelper> GetPriceRows(IRowProvider provider, int version)
		{
			var options = PriceRowOptions.GetOptionsFromReportVersionNumber(version);
			return GetPriceRows(provider, options);
		}

		/// <summary>
		/// Builds rows in this order: for each room bucket, an optional room header, group rows, an
		/// optional accessories row and top-level unit rows. After that come the additional rows,
		/// handled in one of two ways, then a blank row and the grand total.
		/// </summary>
		internal static List<TableHelper> GetPriceRows(IRowProvider provider, PriceRowOptions options)
		{
			//Handle legacy
			if (options.LegacyMode)
			{
				return LegacyGetPriceRows(provider);
			}
			//Whether to use default room only and not use rooms as separating rows 
			var defaultRoomOnly = options.ShowSeparateRooms == false;

			var includeAdditionalRowsInExtraGroup = options.IncludeAdditionalRowsInExtraGroup;

			var showRetailPriceColumn = options.ShowRecommendedRetailPrices;

			var showAccessoriesGroup = options.ShowAccessoriesGroup;

			var vat = provider.MainRoom.Vat;
			var priceRows = new List<TableHelper>();
			double grandTotal = 0.0;
			double fusionGrandTotal = 0.0;
			var rootGroups = provider.PriceRows.OfType<PriceRowGroupViewModel>().Where(o => o.Parent == null);
			double? extraTotal = null;
			double? extraTotalFusion = null;
			// A constant key puts every root group into one bucket. Otherwise the buckets follow
			// the room PricingIdentifier.
			var groupBy = defaultRoomOnly ? new Func<PriceRowGroupViewModel, string>(o => "default room") : new Func<PriceRowGroupViewModel, string>(o => o.Room.PricingIdentifier);

			foreach (var roomIdentifierGroup in rootGroups.GroupBy(groupBy))
			{
				double accessoriesTotal = 0;
				double accessoriesTotalFusion = 0;
				var roomGroups = roomIdentifierGroup.ToList();
				if (!defaultRoomOnly)
				{
					// The room header is bold. Column06 holds a single space when the retail
					// column is shown and is empty otherwise.
					var roomName = roomGroups[0].Room == null ? "unknown room" : roomGroups[0].Room.Name;
					priceRows.Add(new TableHelper { Column01 = "<b>{0}</b>".FormatEx(roomName), Column06 = options.ShowRecommendedRetailPrices ? " " : "" });
				}

				// Root groups of one room that share a Header are merged into one row and ordered
				// by GetPriceRowGroupsOrder.
				foreach (var mainGroup in roomGroups.GroupBy(o => o.Header).OrderBy(o => GetPriceRowGroupsOrder(o, provider.MainRoom)))
				{
					double total = 0;
					double fusionTotal = 0;
					foreach (var group in mainGroup)
					{
						// The scope is the group name, or the header when there is no group. Null
						// Total and FusionTotal values count as 0 in the sums.
						var scope = group.GroupPriceRow.Group == null ? group.GroupPriceRow.Header : group.GroupPriceRow.Group.Name;
						var rows = provider.GetScopeRows(group.Room, scope).ToList();
						total += rows.Sum(o => o.Total.GetValueOrDefault());
						fusionTotal += rows.Sum(o => o.FusionTotal.GetValueOrDefault());
					}
					// Totals under 0.005 in absolute value round to 0.00 and are skipped entirely,
					// so they also stay out of the grand totals. For example, 0.004 is dropped.
					if (Math.Abs(total) >= 0.005)
					{
						var specRow = CreateExtraSpecificPriceRow(
							rowName: mainGroup.Key,
							vat: vat / 100,
							totalPrice: total,
							column4Format: "{0:F2}",
							recommendedRetailPrice: options.ShowRecommendedRetailPrices ? (double?)fusionTotal : (double?)null,
							indent: options.ShowSeparateRooms);
						// A header containing "extra tuotteet", in any case, always gets its own
						// row, and its totals are remembered for the additional-row merge. With
						// several rooms, the last such header wins. With the accessories option,
						// the other headers fold into one "Oheistuotteet" row.
						if (mainGroup.Key.ToLower().Contains("extra tuotteet"))
						{
							extraTotal = total;
							extraTotalFusion = fusionTotal;
							priceRows.Add(specRow);
						}
						else if (showAccessoriesGroup)
						{
							accessoriesTotal += total;
							accessoriesTotalFusion += fusionTotal;
						}
						else
						{
							priceRows.Add(specRow);
						}

						// Every group above the threshold reaches the grand totals, whichever
						// branch showed or folded it.
						grandTotal += total;
						fusionGrandTotal += fusionTotal;
					}
				}

				// At most one accessories row is added per room bucket.
				if (showAccessoriesGroup && Math.Abs(accessoriesTotal) >= 0.005)
				{
					var specRow = CreateExtraSpecificPriceRow(
						rowName: "Oheistuotteet",
						vat: vat / 100,
						totalPrice: accessoriesTotal,
						column4Format: "{0:F2}",
						recommendedRetailPrice: options.ShowRecommendedRetailPrices ? (double?)accessoriesTotalFusion : (double?)null,
						indent: options.ShowSeparateRooms);
					priceRows.Add(specRow);
				}

				// Top-level unit rows belonging to this bucket's rooms (every room in the default
				// room), matched by PricingIdentifier. They are added without the 0.005 threshold.
				// Unit rows with no room are handled after the room loop.
				foreach (var specialPriceRow in provider.PriceRows.OfType<PriceRowUnitViewModel>().Where(o => o.Parent == null && o.Room != null && roomGroups.Any(g => g.Room.PricingIdentifier == o.Room.PricingIdentifier)))
				{
					var specRow = CreateExtraSpecificPriceRow(
						rowName: specialPriceRow.Header,
						vat: vat / 100,
						totalPrice: specialPriceRow.Total.GetValueOrDefault(),
						column4Format: "{0:F2}",
						recommendedRetailPrice: options.ShowRecommendedRetailPrices ? specialPriceRow.FusionTotal : null,
						indent: options.ShowSeparateRooms);
					priceRows.Add(specRow);
					grandTotal += specialPriceRow.Total.GetValueOrDefault();
					fusionGrandTotal += specialPriceRow.FusionTotal.GetValueOrDefault();
				}

				if (options.ShowSeparateRooms)
				{
					// A blank row separates the rooms when rooms are shown separately.
					priceRows.Add(new TableHelper());
				}
			}
			// Top-level unit rows without a room, handled in one of the two branches below.
			var additionals = provider.PriceRows.OfType<PriceRowUnitViewModel>().Where(o => o.Parent == null && o.Room == null);
			// In the merge branch, the additional rows and the room-less units are added to both
			// grand totals; the retail total gets their plain Total. No separate subtotal row is
			// made in this branch.
			if (includeAdditionalRowsInExtraGroup)
			{
				var additionalSum = provider.PriceRows.OfType<PriceRowAdditionalViewModel>()
							.Sum(o => o.Total.GetValueOrDefault()) + additionals.Sum(o => o.Total.GetValueOrDefault());

				grandTotal += additionalSum;
				fusionGrandTotal += additionalSum;

				if (Math.Abs(additionalSum) >= 0.005)
				{
					// Uses the first row whose name contains "extra tuotteet". Without one, a
					// "Lisärivit" row is added instead.
					var extraGroup = priceRows.FirstOrDefault(o => o.Column01.ToLower().Contains("extra tuotteet"));
					if (extraGroup != null)
					{
						var total = extraTotal.GetValueOrDefault();
						extraTotal = total + additionalSum;
						extraTotalFusion = extraTotalFusion.GetValueOrDefault() + additionalSum;
						// Recomputes the extra row for the old extra total plus the additional
						// sum; for example, 100 + 24 shows 124.00. The name "tmp" is thrown away
						// because only columns 3 to 6 are copied. The original name, VAT percent
						// and indent are kept.
						var extra = CreateExtraSpecificPriceRow("tmp", vat / 100, extraTotal.Value, column4Format: "{0:F2}", recommendedRetailPrice: options.ShowRecommendedRetailPrices ? (double?)extraTotalFusion : (double?)null);
						extraGroup.Column03 = extra.Column03;
						extraGroup.Column04 = extra.Column04;
						extraGroup.Column05 = extra.Column05;
						extraGroup.Column06 = extra.Column06;
					}
					else
					{
						priceRows.Add(CreateExtraSpecificPriceRow("Lisärivit", vat / 100, additionalSum, column4Format: "{0:F2}", recommendedRetailPrice: options.ShowRecommendedRetailPrices ? (double?)additionalSum : (double?)null));
					}
				}
			}
			else
			{
				// The "Tavararivit yhteensä" subtotal is taken before the room-less units and
				// additional rows are added. Those rows are then listed after a blank row, each
				// above the threshold, with Total also shown as the retail price.
				priceRows.Add(CreateExtraSpecificPriceRow("Tavararivit yhteensä", vat / 100, grandTotal, bold: true, column4Format: "{0:F2}", recommendedRetailPrice: options.ShowRecommendedRetailPrices ? (double?)fusionGrandTotal : (double?)null));
				priceRows.Add(new TableHelper());

				foreach (var specialPriceRow in additionals)
				{
					if (Math.Abs(specialPriceRow.Total.GetValueOrDefault()) >= 0.005)
					{

						var specRow = CreateExtraSpecificPriceRow(
							rowName: specialPriceRow.Header,
							vat: vat / 100,
							totalPrice: specialPriceRow.Total.GetValueOrDefault(),
							column4Format: "{0:F2}",
							recommendedRetailPrice: options.ShowRecommendedRetailPrices ? specialPriceRow.Total : null);
						priceRows.Add(specRow);
						grandTotal += specialPriceRow.Total.GetValueOrDefault();
						fusionGrandTotal += specialPriceRow.Total.GetValueOrDefault();
					}
				}

				foreach (var additionalRow in provider.PriceRows.OfType<PriceRowAdditionalViewModel>())
				{
					if (Math.Abs(additionalRow.Total.GetValueOrDefault()) >= 0.005)
					{
						var specRow = CreateExtraSpecificPriceRow(
							rowName: additionalRow.Header,
							vat: vat / 100,
							totalPrice: additionalRow.Total.GetValueOrDefault(),
							column4Format: "{0:F2}",
							recommendedRetailPrice: options.ShowRecommendedRetailPrices ? additionalRow.Total : null);
						priceRows.Add(specRow);
						grandTotal += additionalRow.Total.GetValueOrDefault();
						fusionGrandTotal += additionalRow.Total.GetValueOrDefault();
					}
				}

			}
			// The last row carries the currency from the public settings in a 12pt span, in both
			// the total and the retail columns.
			var publicSettings = Services.Get<IPublicSettings>();
			priceRows.Add(new TableHelper());
			priceRows.Add(CreateExtraSpecificPriceRow("Yhteensä", vat / 100, grandTotal, bold: true, column4Format: "<span style=\"font-size:12pt\">{0:F2} " + publicSettings.Currency + "</span>", recommendedRetailPrice: options.ShowRecommendedRetailPrices ? (double?)fusionGrandTotal : null, recommendedRetailPriceFormat: "{0:F2} " + publicSettings.Currency));

			return priceRows;
		}

		/// <summary>
		/// The legacy layout has no rooms, no accessories row and no retail column. Every top-level
		/// unit row is listed without the threshold, and the additional rows always merge into the
		/// first "extra tuotteet" row or into a "Lisärivit" row.
		/// </summary>
		internal static List<TableHelper> LegacyGetPriceRows(IRowProvider provider)
		{
			var vat = provider.MainRoom.Vat;
			var priceRows = new List<TableHelper>();
			double grandTotal = 0.0;
			var rootGroups = provider.PriceRows.OfType<PriceRowGroupViewModel>().Where(o => o.Parent == null);
			double? extraTotal = null;
			foreach (var mainGroup in rootGroups.GroupBy(o => o.Header)
										.OrderBy(o => GetPriceRowGroupsOrder(o, provider.MainRoom)))
			{
				double total = 0;
				foreach (var group in mainGroup)
				{
					var scope = group.GroupPriceRow.Group == null ? group.GroupPriceRow.Header : group.GroupPriceRow.Group.Name;
					var rows = provider.GetScopeRows(group.Room, scope);
					total += rows.Sum(o => o.Total.GetValueOrDefault());
				}
				if (Math.Abs(total) >= 0.005)
				{
					var specRow = CreateExtraSpecificPriceRow(
						rowName: mainGroup.Key,
						vat: vat / 100,
						totalPrice: total,
						column4Format: "{0:F2}",
						recommendedRetailPrice: null);
					if (mainGroup.Key.ToLower().Contains("extra tuotteet"))
					{
						// Keeps the first "extra tuotteet" total, unlike the main layout, where
						// the last one is kept.
						if (!extraTotal.HasValue)
							extraTotal = total;
					}
					priceRows.Add(specRow);
					grandTotal += total;
				}
			}

			foreach (var specialPriceRow in provider.PriceRows.OfType<PriceRowUnitViewModel>().Where(o => o.Parent == null))
			{
				var specRow = CreateExtraSpecificPriceRow(
					rowName: specialPriceRow.Header,
					vat: vat / 100,
					totalPrice: specialPriceRow.Total.GetValueOrDefault(),
					column4Format: "{0:F2}",
					recommendedRetailPrice: null);
				priceRows.Add(specRow);
				grandTotal += specialPriceRow.Total.GetValueOrDefault();
			}

			var additionalSum = provider.PriceRows.OfType<PriceRowAdditionalViewModel>()
				.Sum(o => o.Total.GetValueOrDefault());

			grandTotal += additionalSum;

			if (Math.Abs(additionalSum) >= 0.005)
			{
				var extraGroup = priceRows.FirstOrDefault(o => o.Column01.ToLower().Contains("extra tuotteet"));
				if (extraGroup != null)
				{
					var total = extraTotal.GetValueOrDefault();
					total += additionalSum;
					var extra = CreateExtraSpecificPriceRow("tmp", vat / 100, total, column4Format: "{0:F2}", recommendedRetailPrice: null);
					// Only the VAT, total and net columns are replaced, so the row keeps its name
					// and VAT percent.
					extraGroup.Column05 = extra.Column05;
					extraGroup.Column03 = extra.Column03;
					extraGroup.Column04 = extra.Column04;
				}
				else
				{
					var extra = CreateExtraSpecificPriceRow("Lisärivit", vat / 100, additionalSum, column4Format: "{0:F2}", recommendedRetailPrice: null);
					priceRows.Add(extra);
				}
			}

			priceRows.Add(new TableHelper());

			var publicSettings = Services.Get<IPublicSettings>();
			// The label carries its own <b> tag and bold is false, so Format does not wrap it a
			// second time; the total cell gets bold through column4Format.
			priceRows.Add(CreateExtraSpecificPriceRow("<b>Yhteensä</b>", vat / 100, grandTotal, bold: false, column4Format: "<b><span style=\"font-size:12pt\">{0:F2} " + publicSettings.Currency + "</span></b>", recommendedRetailPrice: null));

			return priceRows;
		}

		/// <summary>
		/// The vat argument is a fraction, since callers pass the room Vat divided by 100, and
		/// totalPrice includes VAT. For a total of 124 at 0.24, the VAT part is 124 − 124/1.24 =
		/// 24. This gives "24%", 24.00, 124.00 and a net of 100.00. column4Format formats both the
		/// total and the net, so a currency suffix appears on both.
		/// </summary>
		internal static TableHelper CreateExtraSpecificPriceRow(string rowName, double vat, double totalPrice, bool bold = false, string column4Format = "{0:F2}", double? recommendedRetailPrice = null, string recommendedRetailPriceFormat = "{0:F2}", bool indent = false)
		{
			var sum = totalPrice - totalPrice / (1 + vat);
			return new TableHelper
			{
				Column01 = Format(rowName, bold),
				Column02 = Format(string.Format(CultureInfo.CurrentCulture, "{0}%", vat * 100), bold),
				Column03 = Format(sum.ToString("F2", CultureInfo.CurrentCulture), bold),
				Column04 = Format(string.Format(CultureInfo.CurrentCulture, column4Format, totalPrice), bold),
				Column05 = Format(string.Format(CultureInfo.CurrentCulture, column4Format, (totalPrice - sum)), bold),
				Column06 = recommendedRetailPrice == null ? "" : Format(string.Format(CultureInfo.CurrentCulture, recommendedRetailPriceFormat, recommendedRetailPrice), bold),
				Column07 = (indent == true ? "20pt" : null)
			};
		}

		/// <summary>
		/// Adds a &lt;b&gt; tag only when bold is set.
		/// </summary>
		private static string Format(string str, bool bold)
		{
			if (!bold)
				return str;
			return "<b>{0}</b>".FormatEx(str);
		}

		/// <summary>
		/// The settings are tied to this report's GUID and loaded through the provider's report
		/// manager.
		/// </summary>
		protected override IReportSettingsBase LoadSettings(INormeRaDataProvider dataProvider)
		{
			var settings = new SingleTransactionReportSettings(dataProvider, ReportGuid, false);
			settings.Load(dataProvider.ReportManager);
			return settings;
		}

		/// <summary>
		/// Printed units whose group's ultimate parent name contains "extra tuotteet" are listed
		/// first under their own heading. The remaining printed units follow under "Oheistuotteet".
		/// Column05 tags every row with its section, and a heading is added only when its section
		/// has rows.
		/// </summary>
		internal static IEnumerable<TableHelper> GetStructureNumberListings(Transaction transaction, Guid reportGuid)
		{
			var result = new List<TableHelper>();
			var extraTuotteetUnits = transaction.Unit.Where(o =>
				   o.CalculatedPrinted &&
					o.CalculatedGroup != null &&
					o.CalculatedGroup.GetUltimateParent().Name.ToLower().Contains("extra tuotteet")).ToList();
			var extraTuotteetListings = GetStructureNumberListings(extraTuotteetUnits, transaction.TransactionSettingsSnapshot, reportGuid).ToList();
			extraTuotteetListings.ForEach(o => o.Column05 = "group extra tuotteet");
			if (extraTuotteetListings.Any())
			{
				result.Add(new TableHelper { Column01 = "<u><span style=\"font-size:13pt;\">Extra tuotteet</span></u>" });
				result.AddRange(extraTuotteetListings);
			}
			// Except removes the extra-tuotteet units, so a unit is listed in at most one section.
			var otherUnits = transaction.Unit.Where(o => o.CalculatedPrinted).Except(extraTuotteetUnits).ToList();
			var otherListings = GetStructureNumberListings(otherUnits, transaction.TransactionSettingsSnapshot, reportGuid).ToList();
			otherListings.ForEach(o => o.Column05 = "group oheistuotteet");
			if (otherListings.Any())
			{
				result.Add(new TableHelper { Column01 = "<u><span style=\"font-size:13pt;\"> <br>Oheistuotteet</span></u>" });
				result.AddRange(otherListings);
			}
			return result;
		}

		/// <summary>
		/// Only structure numbers both present in the transaction snapshot and listed in the
		/// setting "&lt;report guid&gt; {report_structure_numbers}" are used. They are ordered by
		/// CalculatedOrder(null).CalculatedValue.
		/// </summary>
		internal static IEnumerable<TableHelper> GetStructureNumberListings(ICollection<Unit> allUnits, TransactionSettingsSnapshot transactionSettingsSnapshot, Guid reportGuid)
		{
			var result = new List<TableHelper>();

			var reportManager = Services.Get<IReportManager>();
			var structureNumberNumbers = reportManager.GetCollectionSetting<int>(reportGuid.ToString() + " {report_structure_numbers}");

			var ignoredDltEntries = Services.Get<IPublicSettings>().IgnoredDltEntries;
			foreach (var structureNumber in transactionSettingsSnapshot.StructureNumbers.Where(o => structureNumberNumbers.Contains(o.Number)).OrderBy(o => o.CalculatedOrder(null).CalculatedValue))
			{
				if (structureNumber.Number == SinksStructureNumber ||
					structureNumber.Number == MachinesStructureNumber ||
					structureNumber.Number == TapStructureNumber ||
					structureNumber.Number == FansAndDomes ||
					structureNumber.Number == AdditionsStructureNumber)
				{
					result.AddRange(GetExtraOrderCodePlusDescription(allUnits, structureNumber, ignoredDltEntries));
				}
				else if (structureNumber.Number == FramesStructureNumber)
				{
					result.AddRange(GetExtraFrames(allUnits, structureNumber, ignoredDltEntries));
				}
				else if (structureNumber.Number == DoorsStructureNumber || structureNumber.Number == BulkDoorsStructureNumber)
				{
					result.AddRange(GetExtraDoors(allUnits, structureNumber, ignoredDltEntries));
				}
				else
				{
					// Other numbers list the trimmed DLT entry names of printed units, sorted,
					// deduplicated and non-blank. Names in the ignored DLT entries are dropped.
					foreach (var name in allUnits.Where(o => o.StructureNumber == structureNumber.Number)
												.ToList().Where(o => o.CalculatedPrinted)
												.Select(o => o.DLTType.DLTEntry.Name.Trim()).OrderBy(o => o)
												.Distinct().Where(o => !string.IsNullOrWhiteSpace(o)))
					{
						if (!ignoredDltEntries.Contains(name))
						{
							result.Add(new TableHelper
							{
								Column01 = structureNumber.Name,
								Column02 = name
							});
						}
					}
				}
			}
			return result;
		}

		private static IEnumerable<TableHelper> GetExtraOrderCodePlusDescription(IEnumerable<Unit> allUnits, StructureNumber structureNumber, ICollection<string> ignoredDltEntries)
		{
			// The text is the description alone when it already contains the order code, else the
			// order code followed by the description: "A1" and "Sink" give "A1 Sink". The ignored
			// list is checked against this combined text.
			return allUnits.Where(o => o.StructureNumber == structureNumber.Number)
					.Select(o => o.Description.Contains(o.OrderCode) ? o.Description : string.Format("{0} {1}", o.OrderCode, o.Description)).Distinct().Where(o => !ignoredDltEntries.Contains(o))
					.Select(o => new TableHelper { Column01 = structureNumber.Name, Column02 = o });
		}

		/// <summary>
		/// Each door whose DLT entry is not ignored gives "entry (color, color)". Duplicates are
		/// removed, and rows are labelled with the given structure number name.
		/// </summary>
		internal static IEnumerable<TableHelper> GetExtraDoors(IEnumerable<Unit> allUnits, StructureNumber structureNumberDoors, ICollection<string> ignoredDltEntries)
		{
			// Only units of the structure number passed in whose Name starts with "OVIVÄRI" are read.
			var doors = allUnits.Where(o => o.StructureNumber == structureNumberDoors.Number && o.Name.StartsWith("OVIVÄRI")).ToList();

			var result = new List<string>();
			foreach (var door in doors)
			{
				if (door.DLTType != null && door.DLTType.DLTEntry != null)
				{
					var doorDLTText = door.DLTType.DLTEntry.Name;
					if (!ignoredDltEntries.Contains(doorDLTText))
					{
						var color = string.Join(", ", door.DLTType.Colors.Select(o => o.Name));
						result.Add(string.Format("{0} ({1})", doorDLTText, color));
					}
				}
			}

			return result.Distinct().Select(o => new TableHelper { Column01 = structureNumberDoors.Name, Column02 = o });
		}

		/// <summary>
		/// Units are selected by the constant FramesStructureNumber. The given structure number
		/// supplies only the row label. Each entry name whose DLT type matches FramesDltTypeId and
		/// is not ignored is listed once.
		/// </summary>
		public static IEnumerable<TableHelper> GetExtraFrames(IEnumerable<Unit> allUnits, StructureNumber structureNumberFrames, ICollection<string> ignoredDltEntries)
		{
			var frames = allUnits.Where(o => o.StructureNumber == FramesStructureNumber).ToList();

			var result = new List<string>();
			foreach (var frame in frames)
			{
				if (frame.DltTypeDefaults != null)
				{
					foreach (var dlt in frame.DltTypeDefaults.DLTTypes.Where(o => o.DLTTypeId == FramesDltTypeId && o.DLTEntry != null))
					{
						if (!ignoredDltEntries.Contains(dlt.DLTEntry.Name))
						{
							result.Add(dlt.DLTEntry.Name);
						}
					}
				}
			}
			return result.Distinct().Select(o => new TableHelper { Column01 = structureNumberFrames.Name, Column02 = o });
		}

		/// <summary>
		/// Reads the report definition embedded in this assembly under the given name and runs it
		/// through the StringTemplate processing.
		/// </summary>
		public override Stream GetReportStream(string report)
		{
			var stream =
				ReportProcessor.GetReportStream(typeof(SingleTransaction).Assembly, report);
			return ReportProcessor.ProcessReportFromStream(stream, StringTemplate);
		}

		public override void CleanUp()
		{
			base.CleanUp();
		}

		/// <summary>
		/// Layout flags chosen from a version number; LegacyMode overrides all the others.
		/// </summary>
		internal class PriceRowOptions
		{
			public bool LegacyMode { get; internal set; }
			public bool ShowRecommendedRetailPrices { get; internal set; }
			public bool ShowAccessoriesGroup { get; internal set; }
			public bool IncludeAdditionalRowsInExtraGroup { get; internal set; }
			public bool ShowSeparateRooms { get; internal set; }



			/// <summary>
			/// Versions 1 to 8 keep rooms together. Odd and even numbers differ only in the retail
			/// column. Versions 1 and 2 merge the additional rows, 3 and 4 list them separately,
			/// and 5 to 8 repeat that with the accessories row. Versions 9 to 12 show separate
			/// rooms and never merge. Any other number, including 0, gives legacy mode.
			/// </summary>
			internal static PriceRowOptions GetOptionsFromReportVersionNumber(int reportVersionNumber)
			{
				switch (reportVersionNumber)
				{
					case 1:
						return new PriceRowOptions
						{
							ShowAccessoriesGroup = false,
							ShowRecommendedRetailPrices = false,
							IncludeAdditionalRowsInExtraGroup = true,
							ShowSeparateRooms = false,
						};
					case 2:
						return new PriceRowOptions
						{
							ShowAccessoriesGroup = false,
							ShowRecommendedRetailPrices = true,
							IncludeAdditionalRowsInExtraGroup = true,
							ShowSeparateRooms = false,
						};
					case 3:
						return new PriceRowOptions
						{
							ShowAccessoriesGroup = false,
							ShowRecommendedRetailPrices = false,
							IncludeAdditionalRowsInExtraGroup = false,
							ShowSeparateRooms = false,
						};
					case 4:
						return new PriceRowOptions
						{
							ShowAccessoriesGroup = false,
							ShowRecommendedRetailPrices = true,
							IncludeAdditionalRowsInExtraGroup = false,
							ShowSeparateRooms = false,
						};
					case 5:
						return new PriceRowOptions
						{
							ShowAccessoriesGroup = true,
							ShowRecommendedRetailPrices = false,
							IncludeAdditionalRowsInExtraGroup = true,
							ShowSeparateRooms = false,
						};
					case 6:
						return new PriceRowOptions
						{
							ShowAccessoriesGroup = true,
							ShowRecommendedRetailPrices = true,
							IncludeAdditionalRowsInExtraGroup = true,
							ShowSeparateRooms = false,
						};
					case 7:
						return new PriceRowOptions
						{
							ShowAccessoriesGroup = true,
							ShowRecommendedRetailPrices = false,
							IncludeAdditionalRowsInExtraGroup = false,
							ShowSeparateRooms = false,
						};
					case 8:
						return new PriceRowOptions
						{
							ShowAccessoriesGroup = true,
							ShowRecommendedRetailPrices = true,
							IncludeAdditionalRowsInExtraGroup = false,
							ShowSeparateRooms = false,
						};
					case 9:
						return new PriceRowOptions
						{
							ShowAccessoriesGroup = false,
							ShowRecommendedRetailPrices = false,
							IncludeAdditionalRowsInExtraGroup = false,
							ShowSeparateRooms = true,
						};
					case 10:
						return new PriceRowOptions
						{
							ShowAccessoriesGroup = false,
							ShowRecommendedRetailPrices = true,
							IncludeAdditionalRowsInExtraGroup = false,
							ShowSeparateRooms = true,
						};
					case 11:
						return new PriceRowOptions
						{
							ShowAccessoriesGroup = true,
							ShowRecommendedRetailPrices = false,
							IncludeAdditionalRowsInExtraGroup = false,
							ShowSeparateRooms = true,
						};
					case 12:
						return new PriceRowOptions
						{
							ShowAccessoriesGroup = true,
							ShowRecommendedRetailPrices = true,
							IncludeAdditionalRowsInExtraGroup = false,
							ShowSeparateRooms = true,
						};
					default:
						break;
				}
				return new PriceRowOptions
				{
					LegacyMode = true
				};
			}
		}
	}
}
