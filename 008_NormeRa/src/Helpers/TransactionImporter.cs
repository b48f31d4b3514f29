/*
 * Imports a Fusion order file into the sales database as a new transaction. When an earlier
 * transaction with the same Fusion id exists, it also carries that transaction's user-entered data
 * over to the new one. HandleFileSafelyInternal drives the run with progress updates and error
 * dialogs. It calls HandleFileSilent, whose ImportUserInteraction deserializes the file, asks
 * whether to merge or import as new, and builds a fresh Transaction with units, DLT types and
 * general texts. After validation and a first save, the static Copy* helpers move data from the
 * last history row into the new transaction, and price rows are regenerated. All work shares one
 * ISalesDataContext, which is detached at the end whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;
using Common.Licensing;
using Common.UI;
using Common.UI.Helpers;
using Common.UI.ServiceLocator;
using Common.UI.Windows;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.Exceptions;
using NormeRa.FusionDecoder;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Helpers;
using NormeRa.PelviVan.Data.Models;
using NormeRa.PelviVan.Data.Repositories;
using NormeRa.PelviVan.Interfaces;
using NormeRa.Licencing;
using NormeRa.Pricing;
using NormeRa.Pricing.Database;
using Group = NormeRa.PelviVan.Data.Group;
using NormeRa.UserManagement;
using Tomers.WPF.Localization;

namespace NormeRa.Helpers
{
	/// <summary>
	/// Static entry points plus the helpers that copy data from an existing transaction into a
	/// freshly imported one; each Copy* helper writes only to its target argument.
	/// </summary>
	public static class TransactionImporter
	{
		/// <summary>
		/// Decides whether a Fusion unit counts as graphic. The price test comes first, so any unit
		/// whose absolute retail price is 1 or more is never graphic, whatever its name or flags.
		/// </summary>
		internal static bool IsGraphicUnit(UnitsTypeUnit fusionUnit)
		{
			// Stays 0 when the unit has no Prices block, so such a unit goes on to the name and
			// flag tests.
			double unitPrice = 0;
			if (fusionUnit.Prices != null)
				unitPrice = Math.Abs(FusionOrder.StringToDouble(fusionUnit.Prices.Retail));

			// Example: retail "-3" gives Math.Abs 3, so the method returns false; retail "0.5"
			// with the name "#panel" falls through to the next test and returns true.
			if (unitPrice >= 1)
				return false;

			if (fusionUnit.Name.StartsWith("#"))
				return true;
			if (fusionUnit.Name.StartsWith("*"))
				return true;
			if (fusionUnit.IsGraphicItem)
				return true;
			// A unit with structure number 0 and no price tables counts as graphic even without a
			// marker prefix or the IsGraphicItem flag.
			if (fusionUnit.StructureNumber == 0 && !fusionUnit.HasPriceTables)
				return true;

			return false;
		}

		/// <summary>
		/// Copies the user-editable flags and quantities from a unit of the old transaction to the
		/// matching unit of the new one. It then re-resolves the pricing group by its chain of
		/// names, because the target transaction has its own group tree in its settings snapshot.
		/// </summary>
		internal static void CopyUnitSettings(Unit source, Unit target, IEnumerable<Group> targetTransactionTopLevelGroups)
		{
			target.Printed = source.Printed;
			target.IsRemoved = source.IsRemoved;
			target.NeedsSeparatePricingRow = source.NeedsSeparatePricingRow;
			target.Qty = source.Qty;
			target.CargoUnits = source.CargoUnits;
			target.InstallUnits = source.InstallUnits;
			target.ManufacturingUnits = source.ManufacturingUnits;
			target.IsGraphicItem = source.IsGraphicItem;
			target.AnnotationNumber = source.AnnotationNumber;

			// create a list to traverse
			List<string> sourcePricingGroupAssociation = new List<string>();
			// Walks from the source group up through its parents and inserts each name at the
			// front, so the list runs root first. Example: "Doors" under "Base" gives ["Base",
			// "Doors"]. When source.PricingGroup is null, the list is empty.
			for (Group pricingGroup = source.PricingGroup; pricingGroup != null; pricingGroup = pricingGroup.Parent)
				sourcePricingGroupAssociation.Insert(0, pricingGroup.Name);

			// find a matching pricing group in the target transaction
			IEnumerable<Group> groupsToExploreOnThisLevel = targetTransactionTopLevelGroups;
			Group matchingPricingGroup = null;
			// Descends one tree level per name. With ["Base", "Doors"], it finds "Base" among the
			// top-level groups, then "Doors" among Base's children. FirstOrDefault takes the first
			// group with a matching name when siblings share a name.
			for (int i = 0; i < sourcePricingGroupAssociation.Count; i++)
			{
				string groupName = sourcePricingGroupAssociation[i];
				Group matchingGroup = groupsToExploreOnThisLevel.FirstOrDefault(o => o.Name == groupName);

				// if the matching group was not found, further exploring is impossible
				if (matchingGroup == null)
					break;

				// if this is the last traversal step, store the matching group and exit the loop
				if (i == sourcePricingGroupAssociation.Count - 1)
					matchingPricingGroup = matchingGroup;
				else
					groupsToExploreOnThisLevel = matchingGroup.Children;
			}

			// Null whenever the source has no pricing group or any name on the path is missing in
			// the target tree, so the target unit then ends up with no pricing group.
			target.PricingGroup = matchingPricingGroup;
		}

		/// <summary>
		/// Carries customer-facing header data from the old transaction into the new one. Dealer
		/// and Customer are created first when absent, because CopyDataFrom needs an existing
		/// object to fill.
		/// </summary>
		internal static void CopyGeneralTransactionData(Transaction source, Transaction target)
		{
			target.OfferValidUntil = source.OfferValidUntil;
			target.DepositDate = source.DepositDate;
			target.Deposit = source.Deposit;
			if (target.Dealer == null)
				target.Dealer = Dealer.CreateDealer();
			target.Dealer.CopyDataFrom(source.Dealer);
			if (target.Customer == null)
				target.Customer = Customer.CreateCustomer();
			target.Customer.CopyDataFrom(source.Customer);
			target.Image = source.Image;
			target.Vat = source.Vat;
			target.Comments = source.Comments;
			target.Order = source.Order;
			target.Quantity = source.Quantity;
			// Metadata clones are appended to whatever the target already holds; the target list
			// is not cleared first.
			foreach (SupplierMetadata metadata in source.SupplierMetadata)
				target.SupplierMetadata.Add(metadata.Clone());
		}

		/// <summary>
		/// Re-creates the user's own additional price rows on the target. Each clone gets a new Id
		/// and is added to target.PriceRows before its fields are set.
		/// </summary>
		internal static void CopyAdditionalUserRows(Transaction source, Transaction target,
			ISalesDataContext context)
		{
			foreach (PriceRowStandard userRow in source.GetUserAdditionalRows())
			{
				// Rows with a parent are skipped, so only top-level user rows are copied.
				if (userRow.Parent != null)
					continue;

				var clone = context.CreateObject<PriceRowStandard>();
				target.PriceRows.Add(clone);
				clone.Id = Guid.NewGuid();
				clone.Header = userRow.Header;
				clone.IsAutoGenerated = false;//just showing that it's not auto generated any longer
				clone.OnePiecePrice = userRow.OnePiecePrice;
				// do not copy getter/setter but use direct access to avoid created rows and recalculation of price
				clone.PriceModifiers = new PriceModifiers
				{
					FactoryDiscount1 = userRow.PriceModifiers.FactoryDiscount1,
					FactoryDiscount2 = userRow.PriceModifiers.FactoryDiscount2,
					FactoryDiscount3 = userRow.PriceModifiers.FactoryDiscount3,
					SellerMultiplier = userRow.PriceModifiers.SellerMultiplier,
				};
				clone.TransactionUnion = userRow.TransactionUnion;
				clone.Unit = userRow.Unit;
				clone.Vat = userRow.Vat;
				clone.Amount = userRow.Amount;
				clone.Discount = userRow.Discount;
			}
		}

		internal static void CopyReportSpecificValues(Transaction source, Transaction target,
			ISalesDataContext context)
		{
			// Copies the report-specific values stored on the source transaction.
			CopyReportSpecificValues(source.ReportSpecificValues, target, context);
		}

		/// <summary>
		/// Overload used for brand-new imports: it seeds the transaction with every report-specific
		/// value the user has.
		/// </summary>
		internal static void CopyReportSpecificValues(User source, Transaction target, ISalesDataContext context)
		{
			CopyReportSpecificValues(source.GetAllReportSpecificValues(), target, context);
		}

		/// <summary>
		/// Shared worker: each value becomes a new entity with a fresh Id, linked to target both
		/// through clone.Transaction and through target.ReportSpecificValues.
		/// </summary>
		private static void CopyReportSpecificValues(IEnumerable<ReportSpecificValue> reportSpecificValues,
			Transaction target, ISalesDataContext context)
		{
			foreach (var reportSpecificValue in reportSpecificValues)
			{
				var clone = context.CreateObject<ReportSpecificValue>();
				clone.Id = Guid.NewGuid();
				clone.Transaction = target;
				clone.ReportGuid = reportSpecificValue.ReportGuid;
				clone.Key = reportSpecificValue.Key;
				clone.Value = reportSpecificValue.Value;
				target.ReportSpecificValues.Add(clone);
			}
		}

		/// <summary>
		/// Copies the values of general texts shown on the main tab. It reuses a target value with
		/// the same GeneralText Id, or creates, registers and attaches a new one.
		/// </summary>
		internal static void CopyTransactionGeneralTextValues(	Transaction source, 
													Transaction target, 
													ISalesDataContext context)
		{
			foreach (GeneralTextValue sourceGeneralTextValue in source.GeneralTexts.Where(o => o.GeneralText.ShowOnMainTab))
			{
				// SingleOrDefault throws InvalidOperationException if the target already holds two
				// values for the same general text.
				GeneralTextValue? targetGeneralTextValue = target.GeneralTexts.SingleOrDefault(o => o.GeneralText.Id == sourceGeneralTextValue.GeneralText.Id);
				if (targetGeneralTextValue == null)
				{
					targetGeneralTextValue = context.CreateObject<GeneralTextValue>();
					targetGeneralTextValue.GeneralText = sourceGeneralTextValue.GeneralText;
					targetGeneralTextValue.Id = Guid.NewGuid();
					context.AddObject(targetGeneralTextValue);
					target.GeneralTexts.Add(targetGeneralTextValue);
				}

				targetGeneralTextValue.Value = sourceGeneralTextValue.Value;
			}
		}

		/// <summary>
		/// Pairs units of the old and new transaction by FusionId and copies settings across.
		/// Source units with no counterpart in the target are skipped.
		/// </summary>
		internal static void CopyTransactionUnitSettings(Transaction source, Transaction target)
		{
			foreach (Unit sourceUnit in source.Unit)
			{
				try
				{
					// SingleOrDefault throws InvalidOperationException when two target units share
					// this FusionId. The catch turns that into DuplicateFusionIdFoundException,
					// naming the source unit, so the caller can show a dedicated message.
					Unit? targetUnit = target.Unit.SingleOrDefault(o => o.FusionId == sourceUnit.FusionId);
					if (targetUnit != null)
						CopyUnitSettings(sourceUnit, targetUnit, target.TransactionSettingsSnapshot.Groups);
				}
				catch (InvalidOperationException ex)
				{
					throw new DuplicateFusionIdFoundException(sourceUnit.FusionId, sourceUnit.Name, ex);
				}
			}
		}

		/// <summary>
		/// Used when merging: it gives the new transaction the identity of the one it replaces
		/// (number, status, ERP state, state, union, order) together with a copy of each log
		/// message.
		/// </summary>
		internal static void CopyTransactionObligatoryStuff(Transaction source, Transaction target)
		{
			target.TransactionNumber = source.TransactionNumber;
			target.Status = source.Status;
			target.ErpState = source.ErpState;
			target.SetState(source.State, false);
			target.TransactionUnion = source.TransactionUnion;
			target.Order = source.Order;
			foreach (LogMessage message in source.Log)
				target.Log.Add(message.Copy());
		}

		/// <summary>
		/// Duplicates each attachment of source with a new Id and target as its transaction,
		/// copying the stored content through GetAttachment/SetAttachment.
		/// </summary>
		internal static void CopyTransactionAttachments(Transaction source, Transaction target)
		{
			foreach (TransactionAttachment sourceAttachment in source.Attachments)
			{
				var targetAttachment = new TransactionAttachment
				{
					Id = Guid.NewGuid(),
					Transaction = target,
					Filename = sourceAttachment.Filename,
				};
				targetAttachment.SetAttachment(sourceAttachment.GetAttachment());
			}
		}

		/// <summary>
		/// Tries to extract delivery time days from Fusion unit's description
		/// </summary>
		/// <param name="description">The Fusion unit's description</param>
		/// <returns>Delivery time days, or null if the time was not found</returns>
		internal static short? TryParseDeliveryTimeDaysFromDescription(string description)
		{
			if (description == null)
				return null;

			// Only the text after the first '@' is examined. Example: "Base unit@X=1|TA=14" yields
			// "X=1|TA=14".
			string[] splitDesc = description.Split(new[] {'@'}, 2);
			if (splitDesc.Length != 2)
				return null;

			// Segments are separated by '|', and the first one starting with "TA=" wins; empty
			// segments from "||" are dropped.
			string? value = splitDesc[1].Split(new[] {'|'}, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(o => o.StartsWith("TA="));
			if (value == null)
				return null;

			string[] splitValue = value.Split(new[] {'='}, 2);
			if (splitValue.Length != 2)
				return null;

			short days;
			// The value must fit a short. "TA=14" gives 14, while "TA=40000" or "TA=abc" fail to
			// parse and give null.
			if (Int16.TryParse(splitValue[1], out days))
				return days;

			return null;
		}

		/// <summary>
		/// Runs the import without any surrounding error handling, using the logged-in user and
		/// public settings from the service locator. Returns null when the user cancels or is
		/// refused ownership.
		/// </summary>
		internal static Transaction? HandleFileSilent(string fileName, ISalesDataContext context,
			IProgressContext? progress = null)
		{
			var app = new ImportUserInteraction(
				Services.Get<ILoginService>().LoggedInUser as User, 
				context, 
				Services.Get<IPublicSettings>(),
				progress);
			return app.ImportFile(fileName);
		}

		/// <summary>
		/// Full import run: reads the file, validates and saves the new transaction, merges data
		/// from any history, and regenerates price rows. Each known failure is turned into a log
		/// entry and a translated dialog instead of being rethrown.
		/// </summary>
		internal static void HandleFileSafelyInternal(string fileName, IProgressContext progress, ILogWriter log,
			ILoginService loginService)
		{
			// The wait cursor and the context are disposed when the method leaves, after the
			// finally block has finished the progress and detached all entities.
			using (new OverrideCursor(Cursors.Wait))
			using (ISalesDataContext context = Services.Get<ISalesDataContext>())
				try
				{
					progress.UpdateProgress(-1);
					progress.UpdateStatus(LanguageDictionary.Current.Translate<string>(
						"Loc.Sales.FusionOrderImport.ProgressReadingFusionFile",
						"Text", "Reading Fusion file..."));

					Transaction? transaction = HandleFileSilent(fileName, context, progress);

					if (transaction != null)
					{
						progress.UpdateProgress(75);
						progress.UpdateStatus(LanguageDictionary.Current.Translate<string>(
							"Loc.Sales.FusionOrderImport.ProgressSavingOrder", 
							"Text", "Saving order..."));

						// Validation happens before the first SaveChanges. On any error, the
						// messages are joined one per line and shown, and nothing is saved.
						IEnumerable<ValidationResult> validationResults = transaction.Validate(null);
						if (validationResults.Count() > 0)
						{
							string errorMessage = string.Empty;
							foreach (ValidationResult result in validationResults)
								errorMessage += result.ErrorMessage + "\n";

							Services.Get<IMessage>().ShowDialog(errorMessage, MessageType.Error);
							progress.Finish();
							context.DetachAllEntities();
							return;
						}

						// Saved before querying history, so GetHistory runs with the new
						// transaction already stored.
						context.SaveChanges();

						// A non-empty history means the transaction replaces an earlier one, so
						// that one's user data is merged in; otherwise the else branch treats it
						// as a brand-new order.
						List<Transaction> transactionHistoryRows = transaction.GetHistory(context).ToList();
						if (transactionHistoryRows.Any())
						{
							progress.UpdateProgress(85);
							progress.UpdateStatus(LanguageDictionary.Current.Translate<string>(
								"Loc.Sales.FusionOrderImport.ProgressMergingTransactionData", 
								"Text", "Merging transaction data..."));

							// Only the last history row is used as the source of all copied data.
							Transaction lastExistingTransaction = transactionHistoryRows.Last();

							// If the old transaction was the main transaction of its union, the
							// new one takes over that role.
							if (lastExistingTransaction.TransactionUnion != null &&
							    lastExistingTransaction.TransactionUnion.MainTransaction == lastExistingTransaction)
							{
								lastExistingTransaction.TransactionUnion.MainTransaction = transaction;
							}

							// Data copies run in this order, and the results are saved before
							// price rows are rebuilt. CopyTransactionUnitSettings can throw
							// DuplicateFusionIdFoundException at this point, after the first save
							// has already happened.
							CopyGeneralTransactionData(lastExistingTransaction, transaction);
							CopyTransactionGeneralTextValues(lastExistingTransaction, transaction, context);
							CopyTransactionAttachments(lastExistingTransaction, transaction);
							CopyTransactionUnitSettings(lastExistingTransaction, transaction);
							CopyAdditionalUserRows(lastExistingTransaction, transaction, context);
							CopyReportSpecificValues(lastExistingTransaction, transaction, context);
							context.SaveChanges();

							progress.UpdateProgress(90);
							progress.UpdateStatus(LanguageDictionary.Current.Translate<string>(
								"Loc.Sales.FusionOrderImport.ProgressGeneratingPriceRows", 
								"Text", "Generating price rows..."));

							// Price modifiers are read from the old transaction before
							// DeleteAllRows clears the new transaction's rows, and are then handed
							// to the generator.
							List<PriceModifierInfo> priceModifiers = RoomRowGenerator.GetPriceModifiers(lastExistingTransaction);
							PricingDatabase localDbSource = new PricingDatabase(context);
							RoomRowGenerator.DeleteAllRows(transaction, localDbSource);
							// For a transaction in a union, every generated row is assigned to the
							// old union and the union's cached total is cleared.
							if (lastExistingTransaction.TransactionUnion != null)
							{
								foreach (IPriceRowBase row in new RoomRowGenerator(transaction, localDbSource, priceModifiers, false, Services.Get<IPublicSettings>().AdjustSellerPriceToMatchFusionPrice).Generate())
									row.Union = lastExistingTransaction.TransactionUnion;

								lastExistingTransaction.TransactionUnion.CachedTotal = null;
							}
							else
							{
								new RoomRowGenerator(transaction, localDbSource, priceModifiers, true, Services.Get<IPublicSettings>().AdjustSellerPriceToMatchFusionPrice).Generate();
							}
							localDbSource.SaveChanges();
						}
						else
						{
							progress.UpdateProgress(90);
							progress.UpdateStatus(LanguageDictionary.Current.Translate<string>(
								"Loc.Sales.FusionOrderImport.ProgressGeneratingPriceRows",
								"Text", "Generating price rows..."));

							PricingDatabase localDbSource = new PricingDatabase(context);
							// A brand-new order gets price rows without inherited modifiers, plus
							// the logged-in user's report-specific values.
							new RoomRowGenerator(transaction, localDbSource, null, true, Services.Get<IPublicSettings>().AdjustSellerPriceToMatchFusionPrice).Generate();
							User loggedInUser = loginService.LoggedInUser as User;
							// The user is re-read through this context by Id; Single throws if
							// that user is not in the database.
							User user = context.GetQuery<User>().Single(o => o.Id == loggedInUser.Id);
							CopyReportSpecificValues(user, transaction, context);
							localDbSource.SaveChanges();
						}

						progress.UpdateProgress(96);
						progress.UpdateStatus(LanguageDictionary.Current.Translate<string>(
							"Loc.Sales.FusionOrderImport.ProgressRefreshingOrders", 
							"Text", "Refreshing orders..."));

						progress.UpdateProgress(100);
						progress.Finish();
					}
				}
				catch (StructureNumberMissingException ex)
				{
					log.Error($"Structure number #{ex.StructureNumber} (used by '{ex.UnitName}') was not found in the database", ex);

					string message = LanguageDictionary.Current.Translate<string>(
						"Loc.Sales.StructureNumberNotFound", 
						"Text", "Structure number #{0} (used by '{1}') was not found in the database");
					message = string.Format(CultureInfo.CurrentCulture, message, ex.StructureNumber, ex.UnitName);
					Services.Get<IMessage>().ShowDialog(message, MessageType.Error);
				}
				catch (OrderImportException ex)
				{
					log.Error(ex);
					// Some OrderImportExceptions are only logged. ProcessUnits throws one with
					// ShowErrorToUser false after the user chose to cancel the import.
					if (ex.ShowErrorToUser)
					{
						Services.Get<IMessage>().ShowDialog(ex.Message, MessageType.Error);
					}
				}
				catch (DuplicateFusionIdFoundException ex)
				{
					log.Error($"Unit '{ex.UnitName}' has a duplicate Fusion ID {ex.UnitFusionId}", ex);
					string message = string.Format(CultureInfo.CurrentCulture,
						LanguageDictionary.Current.Translate<string>(
						"Loc.Sales.UnitFusionIdDuplicate",
						"Text", "Unit '{0}' has a duplicate Fusion ID {1}."), 
						ex.UnitName, ex.UnitFusionId);
					Services.Get<IMessage>().ShowDialog(message, MessageType.Error);
				}
				catch (TransactionNumberErrorException exc)
				{
					log.Error("The user does not have any available transaction numbers left", exc);
					Services.Get<IMessage>().ShowDialog(LanguageDictionary.Current.Translate<string>(
						"Loc.Sales.UserNoTransactionNumbersLeft",
						"Text", "The user does not have any available transaction numbers left."));
				}
				catch (GeneralTextMissingException ex)
				{
					log.Error(string.Format(CultureInfo.InvariantCulture, "General text #{0} was not found in the database", ex.GeneralText), ex);
					string message = string.Format(CultureInfo.CurrentCulture,
												   LanguageDictionary.Current.Translate<string>(
												   "Loc.Sales.GeneralTextMissing",
												   "Text", "General text #{0} was not found in the database."), 
												   ex.GeneralText);
					Services.Get<IMessage>().ShowDialog(message, MessageType.Error);
				}
				catch (InvalidOperationException ex)
				{
					log.Error("An error occurred while importing XML", ex);
					string message = LanguageDictionary.Current.Translate<string>(
						"Loc.Sales.ErrorOccurred", 
						"Text", "An error occurred while importing XML.");
					Services.Get<IMessage>().ShowDialog(message, ex);
				}
				catch (Exception ex)
				{
					log.Error("The XML provided is in invalid format", ex);
					string message = LanguageDictionary.Current.Translate<string>(
						"Loc.Sales.InvalidXmlFile", 
						"Text", "The XML provided is in invalid format.");
					Services.Get<IMessage>().ShowDialog(message, ex);
				}
				finally
				{
					progress.Finish();
					context.DetachAllEntities();
				}
		}
		
		/// <summary>
		/// Holds one import's state: the context, the user re-read within it, settings, and the
		/// unit progress counters that ProcessUnits and UpdateUnitProgress share.
		/// </summary>
		private class ImportUserInteraction
		{
			private readonly User _loggedInUser;
			private readonly ISalesDataContext _context;
			private readonly IPublicSettings _publicSettings;
			private readonly ILogWriter _log;
			private readonly IProgressContext? _progress;
			
			private int _unitsProcessed;
			private int _unitCount = 1;  // start at 1 in case regex filter is on - to have non-zero progress

			public ImportUserInteraction(User loggedInUser, ISalesDataContext context, IPublicSettings publicSettings, IProgressContext? progress = null)
			{
				_context = context;
				_publicSettings = publicSettings;
				_progress = progress;

				// The user is re-read through _context so that the owner and privilege checks use
				// the instance tracked by this context. Single throws if no user has that Id.
				_loggedInUser = _context.GetQuery<User>().Single(o => o.Id == loggedInUser.Id);
				_log = Services.Get<ILogWriter>();
			}

			/// <summary>
			/// Looks up existing transactions first by the "Room_Reference" Fusion id, then by the
			/// file name without extension. With no match it imports as new; otherwise the user
			/// chooses between merging and importing as new. Returns null whenever the user cancels
			/// or may not take ownership.
			/// </summary>
			internal Transaction ImportFile(string fileName)
			{
				string xmlNameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
				FusionOrder fusionOrder = GetFusionOrder(fileName);
				string fusionId = GetFusionId(fusionOrder);

				// SendingDoesNotLockTransactions widens the search to sent transactions; see
				// GetTransactionsByFusionId.
				IList<Transaction> transactions = GetTransactionsByFusionId(fusionId, _publicSettings.SendingDoesNotLockTransactions);
				if (transactions.Count <= 0)
					transactions = GetTransactionsByFusionId(xmlNameWithoutExt, _publicSettings.SendingDoesNotLockTransactions);

				if (transactions.Count <= 0) // create new transaction and import settings from Fusion
					return DoImportAsNew(fusionOrder);

				bool? mergeUpdate = AskUserMerge();
				if (mergeUpdate == null) // user did not make any choice, cannot continue
					return null;

				if (!mergeUpdate.Value) // user chose to create new transaction and import settings from Fusion
					return DoImportAsNew(fusionOrder);

				// ask user for transaction which one to update
				Transaction mergeInto = transactions.Count == 1
					? transactions.Single()
					: AskUserForTransaction(transactions);

				if (mergeInto == null) // user canceled the action
					return null;

				// Merging into one's own transaction needs no further checks.
				if (mergeInto.Owner.Id == _loggedInUser.Id)
				{
					// if this is my transaction, we can update it without hassle
					return DoMergeInto(mergeInto, fusionOrder);
				}

				// Merging into another user's transaction needs this privilege plus an explicit
				// Yes; without the privilege, the user is told and nothing is imported.
				if (_loggedInUser.HasPrivilege("General_OverrideTransactionOwnerOnImport"))
				{
					if (!AskUserOverrideOwnership())
						return null;

					return DoMergeInto(mergeInto, fusionOrder);
				}

				TellUser(LanguageDictionary.Current.Translate<string>(
					"Loc.Sales.FusionOrderImport.CannotOverrideOwnership",
					"Text", "You do not have enough rights to take ownership of transaction."));
				return null;
			}

			/// <summary>
			/// Builds the id as "Room_Reference", so room "R1" and customer reference "C42" give
			/// "R1_C42". A null order gives an empty string.
			/// </summary>
			private string GetFusionId(FusionOrder fusionOrder)
			{
				string fusionId = string.Empty;

				if (fusionOrder != null)
					fusionId = $"{fusionOrder.Room}_{fusionOrder.Customer.Reference}"; //this needs to be identical with the generation of fusion ids in the transaction metadata table

				return fusionId;
			}

			private static bool AskUserOverrideOwnership()
			{
				MessageWindowResult? result = Services.Get<IMessage>().ShowDialog(LanguageDictionary.Current.Translate<string>(
					"Loc.Sales.FusionOrderImport.FusionOrderOverrideOwnership",
					"Text", "Transaction is owned by another user. Would you like to override ownership of this transaction?"), MessageType.Query, CommonButtonTypes.YesNo);
				return result == MessageWindowResult.Yes;
			}

			private static bool? AskUserMerge()
			{
				ButtonTranslations buttonTranslations = new ButtonTranslations
				{
					Yes = LanguageDictionary.Current.Translate<string>(
						"Loc.Sales.FusionOrderImport.FusionOrderAlreadyExists.UpdateExisting",
						"Text", "Update existing"),
					No = LanguageDictionary.Current.Translate<string>(
						"Loc.Sales.FusionOrderImport.FusionOrderAlreadyExists.ImportAsNew",
						"Text", "Import as new")
				};
				
				MessageWindowResult? result = Services.Get<IMessage>().ShowDialog(LanguageDictionary.Current.Translate<string>(
					"Loc.Sales.FusionOrderImport.FusionOrderAlreadyExists",
					"Text", "Transaction is already present in the database. Would you like to merge update the existing entry?\n\r(choosing [No] will import the transaction as a new entry)"), 
					MessageType.Query, CommonButtonTypes.YesNoCancel, buttonTranslations);
				
				// A closed or missing result maps to null, which aborts the import; Yes maps to
				// true (merge), and every other result maps to false (import as new).
				return result == null || result == MessageWindowResult.Close ? (bool?) null : result == MessageWindowResult.Yes;
			}

			private void UpdateProgress(double progress, string status)
			{
				if (_progress == null)
					return;

				_progress.UpdateProgress(progress);
				_progress.UpdateStatus(status);
			}

			/// <summary>
			/// Advances the unit counter and reports progress between 25 and 65 with integer
			/// arithmetic. Example: unit 3 of 10 gives 25 + 120 / 10 = 37. Does nothing when no
			/// progress context was given, so the counter only moves while progress is reported.
			/// </summary>
			private void UpdateUnitProgress()
			{
				if (_progress == null)
					return;

				_unitsProcessed++;
				_progress.UpdateProgress(25 + _unitsProcessed * 40 / _unitCount);
				string progressText = LanguageDictionary.Current.Translate<string>(
					"Loc.Sales.FusionOrderImport.ProgressProcessingUnitXOutOfY",
					"Text", "Processing unit {0} out of {1}...");
				_progress.UpdateStatus(string.Format(progressText, _unitsProcessed, _unitCount));
			}

			/// <summary>
			/// Importing as new is a merge with no source transaction: a fresh number is allocated
			/// and the default state is applied.
			/// </summary>
			private Transaction? DoImportAsNew(FusionOrder fusionOrder)
			{
				return DoMergeInto(null, fusionOrder);
			}

			/// <summary>
			/// Returns null for empty settings and for patterns that do not compile; the latter are
			/// logged, so a bad setting disables that filter rather than stopping the import.
			/// </summary>
			private static Regex? GetRegexOrNull(string regex)
			{
				if (string.IsNullOrWhiteSpace(regex))
					return null;

				Regex? result;
				if (!string.IsNullOrWhiteSpace(regex))
				{
					try
					{
						result = new Regex(regex);
					}
					catch (ArgumentException ex)
					{
						Services.Get<ILogWriter>().Error("Regex expression could not be parsed (expr: '{0}')".FormatEx(regex), ex);
						result = null;
					}
				}
				else
				{
					result = null;
				}
				
				return result;
			}
            
			/// <summary>
			/// Builds a brand-new Transaction from the Fusion order in every case. With mergeInto
			/// given, it copies that transaction's number, status, state, union and log; otherwise
			/// it allocates the user's next transaction number. Returns null only for a null order.
			/// </summary>
			private Transaction? DoMergeInto(Transaction? mergeInto, FusionOrder fusionOrder)
            {
				long newTransactionNumber = -1;
				
				// The number is reserved before any entity is created. A null or non-positive
				// number throws TransactionNumberErrorException, which the caller reports as
				// having no numbers left.
				if (mergeInto == null)
				{
					// determine new transaction number
					var user = Services.Get<ILoginService>().LoggedInUser as User;
					var nextTransactionNumber = user.GetNextTransactionNumber();
					if (nextTransactionNumber == null || nextTransactionNumber < 1)
						throw new TransactionNumberErrorException();
					newTransactionNumber = nextTransactionNumber.Value;
				}

                if (fusionOrder != null)
                {
                    Transaction transaction = _context.CreateObject<Transaction>();
                    _context.AddObject(transaction);

					// fill transaction settings snapshot with default values
					transaction.TransactionSettingsSnapshot = _context.TransactionSettingsSnapshotRepository.GetDefaultSettingsSnapshot();

					// initialise the transaction
					UpdateProgress(20, LanguageDictionary.Current.Translate<string>(
						"Loc.Sales.FusionOrderImport.ProgressConstructingTransaction",
						"Text", "Constructing transaction..."));
					transaction.Id = Guid.NewGuid();
					transaction.FusionId = GetFusionId(fusionOrder);
					transaction.DateAdded = DateTime.Now;
                    transaction.OfferValidUntil = transaction.DateAdded
                                                    .AddDays(_publicSettings.OfferValidUntilDays);
					transaction.IsDeleted = false;
					transaction.Status = (int)Transaction.StatusEnum.NotSent;
					transaction.Vat = _publicSettings.Vat;

					// The merge source's identity overrides the defaults set just above, including
					// Status.
					if (mergeInto != null)
					{
						CopyTransactionObligatoryStuff(mergeInto, transaction);
					}
					else
					{
						transaction.TransactionNumber = newTransactionNumber;
						transaction.SetState(_context.TransactionStateRepository.GetDefaultTransactionState(), true);
					}
					// Set once the number and union are known, so the history and the union follow.
					transaction.SetOwner(_loggedInUser, _context);

                    transaction.Name = fusionOrder.Name ?? string.Empty;
					transaction.Deposit = (double) fusionOrder.Deposit;
                    DateTime depositDate;
                    // Expects day/month/two-digit-year in invariant culture, so "5/3/24" parses as
                    // 5 March 2024; any other shape falls back to the marker date below.
                    if (DateTime.TryParseExact(fusionOrder.DepositDate, "d/M/yy", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out depositDate))
                        transaction.DepositDate = depositDate;
                    else
                        // Special date that currently indicates to our implementation of Fusion that
                        // the deposit information has not been given.
                        transaction.DepositDate = new DateTime(1970, 1, 1);

					// A missing catalogue id aborts the import with an error that is shown to the
					// user.
					if (fusionOrder.CatalogueId == null)
					{
						string errorMessage = LanguageDictionary.Current.Translate<string>(
							"Loc.Sales.InvalidXmlFile",
							"Text", "The XML provided is in invalid format."); 
						throw new OrderImportException(
							$"{errorMessage}\r\n(FusionOrder/CatalogueId is null)", true);
					}
					
                    transaction.MainCatalogue = new Catalogue
                    {
                    	Id = fusionOrder.CatalogueId.Value,
                        Name = fusionOrder.CatalogueId.Name ?? string.Empty,
                        Version = fusionOrder.CatalogueId.Version ?? string.Empty
                    };

                    // Dealer data comes from the importing user's reseller and salesperson fields,
                    // not from the Fusion file.
                    transaction.Dealer = Dealer.CreateDealer();
                    transaction.Dealer.Address.CopyDataFrom(_loggedInUser.ResellerAddress);
                    transaction.Dealer.Name = _loggedInUser.ResellerName;
                    transaction.Dealer.Email = _loggedInUser.SalespersonEmail;
                    transaction.Dealer.Phone = _loggedInUser.SalespersonPhone;
                    transaction.Dealer.Fax = _loggedInUser.SalespersonFax;
                    transaction.Dealer.VatNum = string.Empty;  // no VAT num in Fusion XML

                    transaction.Customer = Customer.CreateCustomer();
                    transaction.Customer.BusinessPhone = fusionOrder.Customer.BusinessPhone ?? string.Empty;
                    transaction.Customer.Email = fusionOrder.Customer.Email ?? string.Empty;
                    transaction.Customer.Fax = fusionOrder.Customer.Fax ?? string.Empty;
                    transaction.Customer.HomePhone = fusionOrder.Customer.HomePhone ?? string.Empty;
                    transaction.Customer.Mobile = fusionOrder.Customer.Mobile ?? string.Empty;
                    // Name1 and Name2 take the first and second Fusion names; missing entries or
                    // null values become empty strings.
                    transaction.Customer.Name1 = fusionOrder.Customer.Names.Length == 0 ? string.Empty : fusionOrder.Customer.Names[0].Value ?? string.Empty;
                    transaction.Customer.Name2 = fusionOrder.Customer.Names.Length <= 1 ? string.Empty : fusionOrder.Customer.Names[1].Value ?? string.Empty;
                    transaction.Customer.Address.CopyDataFrom(Address.Parse(fusionOrder.Customer.Addresses.Select(o => o.Value)));
                    transaction.Customer.DeliveryAddress.CopyDataFrom(Address.Parse(fusionOrder.Customer.DeliveryAddresses.Select(o => o.Value)));
                    // Both addresses are labelled with the customer's first name.
                    transaction.Customer.Address.Name = transaction.Customer.Name1;
                    transaction.Customer.DeliveryAddress.Name = transaction.Customer.Name1;
                    transaction.Customer.Reference = fusionOrder.Customer.Reference ?? string.Empty;

                    // create units
                    bool? ignoreZeroPricedUnits = null;
					// Each filter is null when its setting is empty or invalid; ProcessUnits then
					// skips that test.
					var ignoreUnitsByNameRegex = GetRegexOrNull(_publicSettings.ImportIgnoreUnitsByNameRegex);
					var ignoreUnitsByDltEntryRegex = GetRegexOrNull(_publicSettings.ImportIgnoreUnitsByDltEntryRegex);
					var ignoreUnitsByOrderCodeRegex = GetRegexOrNull(_publicSettings.ImportIgnoreUnitsByOrderCodeRegex);
					var ignoreUnitsByDescriptionRegex = GetRegexOrNull(_publicSettings.ImportIgnoreUnitsByDescriptionRegex);

					UpdateProgress(25, LanguageDictionary.Current.Translate<string>(
						"Loc.Sales.FusionOrderImport.ProgressProcessingDLTTypes",
						"Text", "Processing DLT types..."));

					// Defaults created during this import are kept here, so units with the same
					// hash reuse the same object before it has been saved and can be found by the
					// database query.
					ICollection<DltTypeDefaults> existingDltTypeDefaults = new Collection<DltTypeDefaults>();
					string defaultsHash = DltTypeDefaults.GetHash(fusionOrder.DLTTypeDefaults);
					// Reuse is keyed by hash: first the objects created in this import, then
					// stored ones; only when both miss is a new set built.
					DltTypeDefaults? existingDefaults = existingDltTypeDefaults.FirstOrDefault(o => o.Hash == defaultsHash) ?? _context.GetQuery<DltTypeDefaults>().FirstOrDefault(o => o.Hash == defaultsHash);
					if (existingDefaults != null)
					{
						transaction.DltTypeDefaults = existingDefaults;
					}
					else
					{
						var newDltTypeDefaults = CreateDltTypeDefaults(fusionOrder.DLTTypeDefaults);
						existingDltTypeDefaults.Add(newDltTypeDefaults);
						transaction.DltTypeDefaults = newDltTypeDefaults;
					}

					UpdateProgress(30, LanguageDictionary.Current.Translate<string>(
						"Loc.Sales.FusionOrderImport.ProgressProcessingUnits",
						"Text", "Processing units..."));
                    // Top-level call with updateProgress true, so _unitCount is the number of
                    // top-level units and only those advance the progress bar.
                    ProcessUnits(transaction, existingDltTypeDefaults, fusionOrder.Units, null, ref ignoreZeroPricedUnits, ignoreUnitsByNameRegex, ignoreUnitsByDltEntryRegex, ignoreUnitsByOrderCodeRegex, ignoreUnitsByDescriptionRegex, true);

					// set initial delivery time according to default setting
					transaction.DeliveryTimeDays = _publicSettings.OwnDeliveryTimeDays;
					// Units without delivery days count as 0. Example: own delivery 10 and unit
					// days 3, null and 7 give 10 + 7 = 17; a null own delivery setting makes the
					// sum null through lifted int addition.
					short maxUnitDeliveryTime = transaction.Unit.Any() ? transaction.Unit.Max(o => o.DeliveryTimeDays ?? (short) 0) : (short) 0;
					transaction.DeliveryTimeDays = (short?) ((int?) transaction.DeliveryTimeDays + maxUnitDeliveryTime);

					UpdateProgress(70, LanguageDictionary.Current.Translate<string>(
						"Loc.Sales.FusionOrderImport.ProgressProcessingGeneralTexts",
						"Text", "Processing general texts..."));
					// Seeds a value for every transaction-scope general text that has a default
					// value; Fusion texts below can override them.
					foreach (GeneralText defaultGenText in _context.GeneralTextRepository.GetGeneralTexts(GeneralTextScope.Transaction).Where(o => o.GeneralTextDefaultValue != null).ToList())
					{
						var generalTextValue = _context.CreateObject<GeneralTextValue>();
						generalTextValue.GeneralText = defaultGenText;
						generalTextValue.Transaction = transaction;
						generalTextValue.Id = Guid.NewGuid();
						generalTextValue.Index = 0;
						generalTextValue.Value = defaultGenText.GeneralTextDefaultValue!.Value;	//checked in query
					}

					// With OverwriteFusionGeneralTextValues set, Fusion's general texts are
					// ignored entirely and only the defaults remain.
					if (!_publicSettings.OverwriteFusionGeneralTextValues)
					{
						foreach (FusionOrderGeneralText fusionUnit in fusionOrder.GeneralTexts)
						{
							int? genTextNumber = null;

							// The title must start with the text number followed by a space, so
							// "16 Quantity" gives number 16. A title without a leading number is
							// logged and skipped.
							string[] splitValueAndNumber = fusionUnit.Title.Split(new[] {' '}, 2, StringSplitOptions.RemoveEmptyEntries);
							GeneralTextValue? generalTextValue = null;

							if (splitValueAndNumber.Length == 2 && int.TryParse(splitValueAndNumber[0], out int textNumber))
								genTextNumber = textNumber;

							if (genTextNumber == null)
							{
								_log.Warning($"Value of general text '{fusionUnit.Title}' (index: {fusionUnit.Index}) does not contain general text number");
								continue;
							}

							// SingleOrDefault throws if two transaction-scope texts share this
							// number; an unknown number is logged and skipped.
							GeneralText? dbGenText = _context.GeneralTextRepository.GetGeneralTexts(GeneralTextScope.Transaction).SingleOrDefault(o => o.Number == genTextNumber);
							if (dbGenText == null)
							{
								_log.Warning(string.Format(CultureInfo.InvariantCulture, "General text #{0} was not found in the database", genTextNumber.Value));
								continue;
							}

							// Reuses the value already created from the defaults, so a text keeps
							// one value per transaction.
							generalTextValue = transaction.GeneralTexts.SingleOrDefault(o => o.GeneralText == dbGenText);
							if (generalTextValue == null)
							{
								generalTextValue = _context.CreateObject<GeneralTextValue>();
								generalTextValue.GeneralText = dbGenText;
								generalTextValue.Transaction = transaction;
								generalTextValue.Id = Guid.NewGuid();
							}

							generalTextValue.Index = fusionUnit.Index;

							// Only single-line texts take the Fusion value. The other two known
							// types keep whatever value they already had, and an unknown type
							// aborts the import.
							switch ((TextFieldType)dbGenText.Type)
							{
								case TextFieldType.SingleLine:
									if (string.IsNullOrWhiteSpace(fusionUnit.Value))
										break;
									// Values longer than 500 characters are cut to the first 500,
									// and the user is informed each time this happens.
									if (fusionUnit.Value.Length > 500)
									{
										fusionUnit.Value = fusionUnit.Value.Substring(0, 500);
										Services.Get<IMessage>().ShowDialog(LanguageDictionary.Current.Translate<string>(
											"Loc.Sales.FusionOrderImport.CustomerDataFieldTooLong",
											"Text", "Fusion customer data field is over the allowed limit of 500 characters."), MessageType.Inform);
									}
									generalTextValue.Value = fusionUnit.Value;
									break;
								case TextFieldType.SingleLineWithThreeDots:
								case TextFieldType.MultiLine:
									break;
								default:
									throw new InvalidOperationException("Unknown general text field type: " + dbGenText.FieldType);
							}

							if (genTextNumber != null)
							{
								// Two text numbers also drive transaction fields: 16 sets Quantity
								// when the value parses as a short, and 21 sets OfferValidUntil
								// when it parses as a date in the current culture.
								switch (genTextNumber)
								{
									case 16:
										if (short.TryParse(generalTextValue.Value, out short quantity))
											transaction.Quantity = quantity;
										break;
									case 21:
										DateTime deadlineDate;
										if (DateTime.TryParse(generalTextValue.Value, out deadlineDate))
											transaction.OfferValidUntil = deadlineDate;
										break;
									default:
										// ignore
										break;
								}
							}

							_context.AddObject(generalTextValue);
						}
					}

					_context.AddObject(transaction);
					return transaction;
                }
                else
                {
                    // Reached only when the order is null; the transaction number may already have
                    // been taken at this point.
                    return null;
                }
            }

			/// <summary>
			/// Parses Fusion structure to our local database
			/// </summary>
			/// <param name="transaction"></param>
			/// <param name="existingDltTypeDefaults"></param>
			/// <param name="units">Fusion series of units</param>
			/// <param name="parent"></param>
			/// <param name="ignoreZeroPricedUnits">Can be either true, false or null. 
			/// true will not prompt the user and will throw away units with zero price, 
			/// false will not prompt the user and will keep them. Once the user confirms to save or throw away subtree
			/// of units, the setting is never prompted again.
			/// null means that the user wants to be asked about the new subtree of units</param>
			/// <param name="ignoreUnitsByNameRegex"></param>
			/// <param name="ignoreUnitsByDltEntryRegex"></param>
			/// <param name="ignoreUnitsByOrderCodeRegex"></param>
			/// <param name="ignoreUnitsByDescriptionRegex"></param>
			/// <param name="updateProgress"></param>
			private void ProcessUnits(	Transaction transaction,
										ICollection<DltTypeDefaults> existingDltTypeDefaults,
										IEnumerable<UnitsTypeUnit> units, 
										Unit? parent, 
										ref bool? ignoreZeroPricedUnits,
										Regex? ignoreUnitsByNameRegex,
										Regex? ignoreUnitsByDltEntryRegex,
										Regex? ignoreUnitsByOrderCodeRegex,
										Regex? ignoreUnitsByDescriptionRegex,
										bool updateProgress)
            {
				// Recursive over the unit tree. ignoreZeroPricedUnits is passed by ref, so a
				// decision made for one unit carries over to every later unit and every nesting
				// level.
				GraphicalUnitsAction graphicalUnitsAction = _publicSettings.GraphicalUnitsAction;

				// Only the top-level call resets the total, which keeps child units out of the
				// progress count.
				if (updateProgress)
					_unitCount = units.Count();

				foreach (UnitsTypeUnit fusionUnit in units)
                {
					if (updateProgress)
						UpdateUnitProgress();

					// Ignored units are skipped together with all their children, because
					// recursion happens only for imported units. The order-code and description
					// filters skip units whose field is null.
					if (ignoreUnitsByNameRegex != null && ignoreUnitsByNameRegex.IsMatch(fusionUnit.Name))
						continue;
					if (ignoreUnitsByOrderCodeRegex != null && fusionUnit.OrderCode != null && ignoreUnitsByOrderCodeRegex.IsMatch(fusionUnit.OrderCode))
						continue;
					if (ignoreUnitsByDescriptionRegex != null && fusionUnit.Description != null && ignoreUnitsByDescriptionRegex.IsMatch(fusionUnit.Description))
						continue;
					// With the Skip action, graphic units are dropped here; with other actions
					// they are imported and flagged further down.
					if (graphicalUnitsAction == GraphicalUnitsAction.Skip && IsGraphicUnit(fusionUnit))
						continue;

					bool isCustomPricesFeatureEnabled = Services.Get<ILicenseService>().IsFeatureEnabled(Features.CustomPriceLists);
					// With custom price lists licensed, a unit whose order code has a price in any
					// active list is not treated as zero-priced, even if Fusion says 0.
					bool priceOverridden = isCustomPricesFeatureEnabled && _context.GetQuery<PriceList>().Where(pl => pl.IsActive).SelectMany(pl => pl.Prices).Any(p => p.OrderCode == fusionUnit.OrderCode);
					if (FusionOrder.StringToDouble(fusionUnit.Prices.Retail).AlmostEquals(0) && !priceOverridden)
					{
						if (!ignoreZeroPricedUnits.HasValue)
						{
							// The setting fixes the answer without asking; otherwise the user is
							// asked. Yes skips just this unit, YesToAll and NoToAll fix the answer
							// for the rest of the import, and any other answer keeps the unit and
							// asks again next time.
							switch (_publicSettings.ZeroPriceUnitsAction.ValueInt)
							{
								case ZeroPriceUnitsAction.CodeInclude:
									ignoreZeroPricedUnits = false;
									break;

								case ZeroPriceUnitsAction.CodeSkip:
									ignoreZeroPricedUnits = true;
									break;

								default:
									MessageWindowResult? result = Services.Get<IMessage>().ShowDialog(
										string.Format(CultureInfo.CurrentCulture, LanguageDictionary.Current.Translate<string>(
											"Loc.Sales.FusionOrderImport.PriceIsZeroQuestion",
											"Text", "Unit {0} has zero price. Do you want to skip it and all of its child units (if any)?"), 
											fusionUnit.OrderCode)
										,MessageType.Query, Options.YESNOCANCELDEFAULTNO);
									if (result == MessageWindowResult.Yes)
										continue;
									else if (result == MessageWindowResult.YesToAll)
										ignoreZeroPricedUnits = true;
									else if (result == MessageWindowResult.NoToAll)
										ignoreZeroPricedUnits = false;
									break;
							}
						}

						if (ignoreZeroPricedUnits.HasValue && ignoreZeroPricedUnits.Value == true)
							continue;
					}

					// A unit whose absolute retail price exceeds this bound is never imported. Yes
					// skips it and its children and continues; any other answer throws an
					// OrderImportException that is logged but not shown.
					if (Math.Abs(FusionOrder.StringToDouble(fusionUnit.Prices.Retail)) > 2000000000 /*2" billion"*/)
					{
						string errMsg = LanguageDictionary.Current.Translate<string>(
						"Loc.Sales.FusionOrderImport.UnitPriceNotAvailable",
						"Text", "Unit '{0}' is not available and cannot be imported.").FormatEx(fusionUnit.OrderCode);
						ButtonTranslations buttonTranslations = new ButtonTranslations
						{
							Yes = LanguageDictionary.Current.Translate<string>(
							"Loc.Sales.FusionOrderImport.UnitPriceNotAvailable.SkipUnitAndContinueImport",
							"Text", "Skip unit and continue"),
							No = LanguageDictionary.Current.Translate<string>(
							"Loc.Sales.FusionOrderImport.UnitPriceNotAvailable.CancelImport",
							"Text", "Cancel import"),
						};
						if (Services.Get<IMessage>().ShowDialog(errMsg, MessageType.Query, CommonButtonTypes.YesNo, buttonTranslations) != MessageWindowResult.Yes)
							throw new OrderImportException(errMsg, false);
					}
					else
					{
						// SingleOrDefault throws if the snapshot holds two entries with this
						// number. A matching entry can mark the unit to be ignored for its
						// catalogue, but only when the unit has a catalogue id.
						StructureNumber structureNumber = transaction.TransactionSettingsSnapshot.StructureNumbers.SingleOrDefault(o => o.Number == fusionUnit.StructureNumber);
						if (structureNumber != null && fusionUnit.CatalogueId != null)
						{
							var fusionCatalogue = _context.GetQuery<FusionCatalogue>().SingleOrDefault(o => o.FusionId == fusionUnit.CatalogueId.Value);
							if (structureNumber.CalculatedIgnoreOnImport(fusionCatalogue).CalculatedValue)
								continue;
						}						

						// The unit is registered with the context before its fields are filled.
						Unit newUnit = _context.CreateObject<Unit>();
						_context.AddObject(newUnit);
						newUnit.Id = Guid.NewGuid();
						newUnit.Transaction = transaction;
						newUnit.OrderCode = fusionUnit.OrderCode ?? string.Empty;
						if (Int32.TryParse(fusionUnit.AnnotationNumber, out int annNumber))
							newUnit.AnnotationNumber = annNumber;
						newUnit.Catalogue = new Catalogue
						{
							Id = fusionUnit.CatalogueId?.Value ?? 0,
							Name = fusionUnit.CatalogueId?.Name ?? string.Empty,
							Version = fusionUnit.CatalogueId?.Version ?? string.Empty
						};
						// Fusion stores these counts scaled: cargo by 100 and install and
						// manufacturing by 10, so cargo 250 becomes 2.5 and install 15 becomes
						// 1.5.
						newUnit.CargoUnits = fusionUnit.CargoUnits / 100.0;
						newUnit.InstallUnits = fusionUnit.InstallUnits / 10.0;
						newUnit.ManufacturingUnits = fusionUnit.ManufacturingUnits / 10.0;
						newUnit.FusionId = fusionUnit.Id;

						// parameter units
						if (fusionUnit.ParameterReplacements != null)
							foreach (UnitsTypeUnitParameterReplacement paramReplacement in fusionUnit.ParameterReplacements)
							{
								var replacement = new UnitParameterReplacement
								{
									Id = Guid.NewGuid(),
									ParameterId = paramReplacement.ParameterId,
									Value = FusionOrder.StringToDouble(paramReplacement.Value),
								};
								newUnit.UnitParameterReplacements.Add(replacement);
							}

						// other stuff
						if (IsGraphicUnit(fusionUnit))
						{
							newUnit.IsGraphicItem = true;
							if (graphicalUnitsAction == GraphicalUnitsAction.ImportAsRemoved)
								newUnit.IsRemoved = true;
						}

						// A DLT entry name matching the regex (after trimming) marks the unit
						// removed but still imports it, unlike the other filters, which skip the
						// unit.
						if (ignoreUnitsByDltEntryRegex != null && fusionUnit.DLTType.DLTEntry?.Value != null && ignoreUnitsByDltEntryRegex.IsMatch(fusionUnit.DLTType.DLTEntry.Value.Trim()))
							newUnit.IsRemoved = true;

						// A catalogue-specific setting takes precedence over the common
						// (catalogue-less) one, also where the catalogue's row leaves Removed unset.
						// With neither, IsRemoved stays false.
						if (!newUnit.IsRemoved)
						{
							StructureNumber? settingsStructureNumber = transaction.TransactionSettingsSnapshot.StructureNumbers.FirstOrDefault(o => o.Number == fusionUnit.StructureNumber);
							if (settingsStructureNumber != null)
								newUnit.IsRemoved = settingsStructureNumber.CalculatedRemoved(_context.GetQuery<FusionCatalogue>().SingleOrDefault(o => o.FusionId == newUnit.Catalogue.Id)).CalculatedValue;
							// else treat all units as known
						}

						// Fusion ids below 1 abort the whole import with an error shown to the
						// user. Later merges pair units by this id.
						if (newUnit.FusionId < 1)
						{
							string templateFusionIdInvalidString = LanguageDictionary.Current.Translate<string>(
								"Loc.Sales.FusionOrderImport.ErrorFusionIDInvalid",
								"Text", "Fusion ID is invalid on unit '{0}'; Fusion ID is {1}; Fusion ID should be always greater than 0.");
							string errMsg = string.Format(CultureInfo.CurrentCulture, templateFusionIdInvalidString, fusionUnit.Name, newUnit.FusionId);
							throw new OrderImportException(errMsg, true);
						}

						newUnit.Description = fusionUnit.Description ?? string.Empty;
						// Delivery days are read from a "TA=" segment after '@' in the
						// description; see TryParseDeliveryTimeDaysFromDescription.
						newUnit.DeliveryTimeDays = TransactionImporter.TryParseDeliveryTimeDaysFromDescription(newUnit.Description);
						newUnit.Dimensions = new Dimensions
						{
							X = FusionOrder.StringToDouble(fusionUnit.Dimensions.X),
							Y = FusionOrder.StringToDouble(fusionUnit.Dimensions.Y),
							Z = FusionOrder.StringToDouble(fusionUnit.Dimensions.Z),
							IsFixed = fusionUnit.Dimensions.IsFixed,
						};
                        newUnit.Coordinates = new Coordinates
                        {
                            X = FusionOrder.StringToDouble(fusionUnit.Coordinates.X),
                            Y = FusionOrder.StringToDouble(fusionUnit.Coordinates.Y),
                            Z = FusionOrder.StringToDouble(fusionUnit.Coordinates.Z)
                        };
                        DLTType dltType = CreateDltType(fusionUnit.DLTType);
						newUnit.DLTType = dltType;
						newUnit.Handedness = fusionUnit.Handedness;
						newUnit.Index = fusionUnit.Index;
						newUnit.Name = fusionUnit.Name ?? string.Empty;
						// Fusion prices are stored with VAT added. With Vat 20 the factor is 1.2,
						// so a retail price of "100" becomes 120.
						double vat = 1 + transaction.Vat / 100.0;
						newUnit.Price = new UnitPrice
						{
							Basic = FusionOrder.StringToDouble(fusionUnit.Prices.Basic) * vat,
							Retail = FusionOrder.StringToDouble(fusionUnit.Prices.Retail) * vat,
							Trade = FusionOrder.StringToDouble(fusionUnit.Prices.Trade) * vat
						};

						// A price from an active custom price list replaces the retail price. It
						// is multiplied by 100 and by the VAT factor, so 12.5 with Vat 20 gives
						// 1500.
						if (isCustomPricesFeatureEnabled)
                        {
							var fusionCatalogue = fusionUnit.CatalogueId == null ? null : _context.GetQuery<FusionCatalogue>().SingleOrDefault(o => o.FusionId == fusionUnit.CatalogueId.Value);
							double? priceWithoutVat = _context.PriceListRepository.GetPriceWithoutVatForOrderCode(newUnit.OrderCode, newUnit.Dimensions, Services.Get<IObjectSelector>(), fusionCatalogue);
							if (priceWithoutVat != null)
								newUnit.Price.Retail = priceWithoutVat.Value * 100 * vat;
						}

						newUnit.Qty = fusionUnit.Qty;
                        newUnit.LinkType = (short)fusionUnit.LinkType;
                        newUnit.StructureNumber = fusionUnit.StructureNumber;
						// Null for top-level units; nested calls pass the newly created parent.
						newUnit.Parent = parent;

						// Unit-level DLT defaults are shared by hash, the same way as the
						// transaction's defaults.
						if (fusionUnit.DLTTypeDefaults != null)
						{
							string hash = DltTypeDefaults.GetHash(fusionUnit.DLTTypeDefaults);
							var existingDlType = existingDltTypeDefaults.FirstOrDefault(o => o.Hash == hash) ?? _context.GetQuery<DltTypeDefaults>().FirstOrDefault(o => o.Hash == hash);
							if (existingDlType != null)
							{
								newUnit.DltTypeDefaults = existingDlType;
							}
							else
							{
								var newDltTypeDefaults = CreateDltTypeDefaults(fusionUnit.DLTTypeDefaults);
								existingDltTypeDefaults.Add(newDltTypeDefaults);
								newUnit.DltTypeDefaults = newDltTypeDefaults;
							}
						}

						// Children are processed with this unit as parent and without progress
						// updates, sharing the same zero-price decision and filters.
						if (fusionUnit.Units != null)
							ProcessUnits(	transaction,
											existingDltTypeDefaults,
											fusionUnit.Units,
											newUnit,
											ref ignoreZeroPricedUnits,
											ignoreUnitsByNameRegex,
											ignoreUnitsByDltEntryRegex,
											ignoreUnitsByOrderCodeRegex,
											ignoreUnitsByDescriptionRegex,
											updateProgress: false);
					}
                }
            }

			/// <summary>
			/// Builds a new defaults set with one DLT type per Fusion entry, each registered with
			/// the context.
			/// </summary>
			private DltTypeDefaults CreateDltTypeDefaults(DLTTypeType[] defaults)
			{
				var dltTypeDefaults = _context.CreateObject<DltTypeDefaults>();
				dltTypeDefaults.Id = Guid.NewGuid();

				foreach (DLTTypeType dltType in defaults)
				{
					DLTType newDltType = CreateDltType(dltType);
					dltTypeDefaults.DLTTypes.Add(newDltType);
					_context.AddObject(newDltType);
				}

				// The hash is computed from the built entity after all DLT types are added. Later
				// lookups compare this stored Hash with the hash of a Fusion defaults array.
				dltTypeDefaults.Hash = DltTypeDefaults.GetHash(dltTypeDefaults);
				return dltTypeDefaults;
			}

			private DLTType CreateDltType(DLTTypeType xmlDltType)
            {
                DLTType dltType = _context.CreateObject<DLTType>();
				dltType.Id = Guid.NewGuid();
				dltType.DLTTypeId = xmlDltType.Id;
                dltType.Description = xmlDltType.Description ?? string.Empty;
                // A missing Fusion DLT entry becomes an entry with Id -1 and an empty name, so the
                // DLT type always has a DLTEntry.
                dltType.DLTEntry = xmlDltType.DLTEntry == null ? new DLTEntry
				{
					Id = -1,
					Name = string.Empty,
				} : new DLTEntry
				{
					Id = xmlDltType.DLTEntry.Id,
					Name = xmlDltType.DLTEntry.Value ?? string.Empty,
                };
                dltType.PartOfPriceTable = xmlDltType.PartOfPriceTable;

                // create colour
                if (xmlDltType.Colours != null && xmlDltType.Colours.Colour != null)
                    foreach (DLTTypeTypeColoursColour fusionColour in xmlDltType.Colours.Colour)
                    {
                        Color colour = _context.CreateObject<Color>();
						colour.Id = Guid.NewGuid();
						colour.FusionId = fusionColour.Id;
                        colour.Name = fusionColour.Value ?? string.Empty;
                        colour.Type = fusionColour.Type ?? string.Empty;
                        colour.Index = fusionColour.Index;
                        colour.DLTType = dltType;
                        dltType.Colors.Add(colour);
                        _context.AddObject(colour);
                    }

                return dltType;
            }

			/// <summary>
			/// An empty file name yields an empty FusionOrder without reading anything; otherwise
			/// FusionDecoder reads the file as text, which is then deserialized.
			/// </summary>
			private FusionOrder GetFusionOrder(string fileName)
            {
                FusionOrder fusionOrder = new FusionOrder();
				if (!string.IsNullOrEmpty(fileName))
                    using (XmlTextReader reader = new XmlTextReader(new StringReader(FusionDecoder.FusionDecoder.ReadFusionFile(fileName))))
                    {
                        // With no XmlResolver, the reader does not resolve external resources such
                        // as DTDs or entities referenced by the file.
                        reader.XmlResolver = null;
                        XmlSerializer serializer = new XmlSerializer(typeof(FusionOrder));
                        fusionOrder = (FusionOrder)serializer.Deserialize(reader);
                    }
				return fusionOrder;
            }
			
			private static void TellUser(string message)
			{
				Services.Get<IMessage>().ShowDialog(message, MessageType.Information);
			}

			/// <summary>
			/// Lets the user pick one of several matching transactions by number and name. A null
			/// result means the dialog was cancelled; Single throws unless exactly one item was
			/// picked.
			/// </summary>
			private static Transaction? AskUserForTransaction(IEnumerable<Transaction> existingTransactions)
			{
				List<object> result = Services.Get<IObjectSelector>().Show(typeof (Transaction), existingTransactions.ToList(), new[] { "TransactionNumber", "Name" });
				if (result != null)
					return result.Single() as Transaction;
				else
					return null;
			}

			/// <summary>
			/// Deleted transactions are included. When sending locks transactions, only unsent ones
			/// count, and any in a union must belong to a union that is not sent.
			/// </summary>
			private IList<Transaction> GetTransactionsByFusionId(string fusionId, bool sendingDoesNotLockTransactions)
            {
				List<Transaction> transactions;
				if (sendingDoesNotLockTransactions)
				{
					transactions = _context.TransactionRepository.GetAllTransactions(TransactionQueryOptions.IncludeDeleted, null, o => o.FusionId == fusionId);
				}
                else
				{
					transactions = _context.TransactionRepository.GetAllTransactions(TransactionQueryOptions.IncludeDeleted, null, o => o.FusionId == fusionId && o.Status == (int)Transaction.StatusEnum.NotSent);
					transactions = transactions.Where(o => o.TransactionUnion == null || !o.TransactionUnion.IsSent).ToList();
				}
				return transactions;
			}
		}
	}
}
