using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Common.UI.ServiceLocator;
using Common.UI.Windows;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Helpers;
using NormeRa.PelviVan.NormeRaService;
using NormeRa.UserManagement;
using Tomers.WPF.Localization;

namespace NormeRa.Helpers
{
	public enum TransactionSenderResult
	{
		Success,
		FailUnknownReason,
		FailMustAcceptSendingTerms
	}

	/// <summary>
	/// Sends orders and their attachments to the suppliers.
	/// </summary>
	public interface ITransactionSender
	{
		TransactionSenderResult SendTransaction(Transaction transaction, ISalesDataContext context, bool alwaysSendAttachments);

		TransactionSenderResult SendTransactionUnion(TransactionUnion transactionUnion, ISalesDataContext context, bool alwaysSendAttachments);

		void SendTransactionAttachment(TransactionAttachment attachment, ISalesDataContext context);
	}

	/// <summary>
	/// Splits an order by the supplier each unit resolves to (structure number, then catalogue,
	/// then the default supplier), asks the user to accept each supplier's sending terms, and hands
	/// every supplier its own unit tree through the supplier's implementation.
	/// </summary>
	public class TransactionSender : ITransactionSender
	{
		private readonly ILogWriter _log;
		private readonly IProgress _progress;
		private readonly ILoginService _loginService;
		private readonly IMessage _message;

		public TransactionSender(ILogWriter log, IProgress progress, ILoginService loginService, IMessage message)
		{
			if (log == null) throw new ArgumentNullException("log");
			if (progress == null) throw new ArgumentNullException("progress");
			if (loginService == null) throw new ArgumentNullException("loginService");
			if (message == null) throw new ArgumentNullException("message");

			_log = log;
			_progress = progress;
			_loginService = loginService;
			_message = message;
		}

		/// <summary>
		/// The implementation of the default supplier for the logged-in user, or null when no
		/// supplier is marked default or its type is unknown.
		/// </summary>
		public static ISupplierImpl GetDefaultSupplier(ISalesDataContext context, IMessage messageService, ILoginService loginService)
		{
			var supplier = context.SupplierRepository.GetDefaultSupplier();
			if (supplier == null)
				return null;

			try
			{
				return supplier.GetImplementation(loginService.LoggedInUser);
			}
			catch (InvalidOperationException ex)
			{
				messageService.ShowDialog(ex);
				return null;
			}
		}

		public TransactionSenderResult SendTransaction(Transaction transaction, ISalesDataContext context, bool alwaysSendAttachments)
		{
			if (transaction == null) throw new ArgumentNullException("transaction");
			if (context == null) throw new ArgumentNullException("context");

			var unitsBySupplier = GetUnitsBySupplier(transaction, context);
			if (unitsBySupplier == null)
				return TransactionSenderResult.FailUnknownReason;

			var implementations = unitsBySupplier.Keys.ToDictionary(o => o, o => o.GetImplementation(_loginService.LoggedInUser));
			foreach (var supplier in unitsBySupplier.Keys)
			{
				if (!AcceptSendingTerms(transaction, transaction.SupplierMetadata, supplier, implementations[supplier], context))
					return TransactionSenderResult.FailMustAcceptSendingTerms;
			}

			var sent = RunWithProgress(progressContext => unitsBySupplier.All(pair =>
			{
				_log.Information("Sending transaction {0} to supplier '{1}'".FormatEx(transaction.TransactionNumber, pair.Key.Name));
				if (!implementations[pair.Key].SendTransaction(transaction, pair.Value, context, _log, progressContext, _message))
					return false;
				transaction.AddTransactionSentLogMessage(pair.Key.Name, context);
				return true;
			}));
			if (!sent)
				return TransactionSenderResult.FailUnknownReason;

			// Suppliers without a feedback channel leave the status alone; the order counts as sent.
			if (transaction.Status == (int)Transaction.StatusEnum.NotSent)
			{
				transaction.Status = (int)Transaction.StatusEnum.Sent;
				context.SaveChanges();
			}

			if (alwaysSendAttachments)
			{
				foreach (var supplier in unitsBySupplier.Keys)
					implementations[supplier].SendTransactionAttachments(transaction, context);
			}

			return TransactionSenderResult.Success;
		}

		public TransactionSenderResult SendTransactionUnion(TransactionUnion transactionUnion, ISalesDataContext context, bool alwaysSendAttachments)
		{
			if (transactionUnion == null) throw new ArgumentNullException("transactionUnion");
			if (context == null) throw new ArgumentNullException("context");

			var unitsBySupplier = new Dictionary<Supplier, IDictionary<Transaction, IList<UnitWrapper>>>();
			foreach (var transaction in transactionUnion.CalculatedChildren)
			{
				var transactionUnits = GetUnitsBySupplier(transaction, context);
				if (transactionUnits == null)
					return TransactionSenderResult.FailUnknownReason;

				foreach (var pair in transactionUnits)
				{
					if (!unitsBySupplier.ContainsKey(pair.Key))
						unitsBySupplier[pair.Key] = new Dictionary<Transaction, IList<UnitWrapper>>();
					unitsBySupplier[pair.Key][transaction] = pair.Value;
				}
			}

			if (!unitsBySupplier.Any())
			{
				_message.ShowDialog(LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionSender.NoSupplier", "Text", "No supplier found for the order."), MessageType.Error);
				return TransactionSenderResult.FailUnknownReason;
			}

			var implementations = unitsBySupplier.Keys.ToDictionary(o => o, o => o.GetImplementation(_loginService.LoggedInUser));
			foreach (var supplier in unitsBySupplier.Keys)
			{
				if (!AcceptSendingTerms(transactionUnion, transactionUnion.SupplierMetadata, supplier, implementations[supplier], context))
					return TransactionSenderResult.FailMustAcceptSendingTerms;
			}

			var sent = RunWithProgress(progressContext => unitsBySupplier.All(pair =>
			{
				_log.Information("Sending transaction union '{0}' to supplier '{1}'".FormatEx(transactionUnion.Name, pair.Key.Name));
				if (!implementations[pair.Key].SendTransactionUnion(transactionUnion, pair.Value, context, _log, progressContext, _message))
					return false;
				transactionUnion.AddTransactionSentLogMessage(pair.Key.Name, context);
				return true;
			}));
			if (!sent)
				return TransactionSenderResult.FailUnknownReason;

			var mainTransaction = transactionUnion.MainTransaction;
			if (mainTransaction != null && mainTransaction.Status == (int)Transaction.StatusEnum.NotSent)
			{
				foreach (var transaction in transactionUnion.CalculatedChildren)
					transaction.Status = (int)Transaction.StatusEnum.Sent;
				context.SaveChanges();
			}

			if (alwaysSendAttachments)
			{
				foreach (var supplier in unitsBySupplier.Keys)
					implementations[supplier].SendTransactionUnionAttachments(transactionUnion, context);
			}

			return TransactionSenderResult.Success;
		}

		/// <summary>
		/// Sends one attachment to the supplier chosen for it, or to the default supplier.
		/// </summary>
		public void SendTransactionAttachment(TransactionAttachment attachment, ISalesDataContext context)
		{
			if (attachment == null) throw new ArgumentNullException("attachment");
			if (context == null) throw new ArgumentNullException("context");

			var supplier = attachment.Supplier ?? context.SupplierRepository.GetDefaultSupplier();
			if (supplier == null)
			{
				_message.ShowDialog(LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionSender.NoSupplier", "Text", "No supplier found for the order."), MessageType.Error);
				return;
			}

			var implementation = supplier.GetImplementation(_loginService.LoggedInUser);
			RunWithProgress(progressContext =>
			{
				implementation.SendTransactionAttachment(attachment, context, _log, progressContext);
				return true;
			});
		}

		/// <summary>
		/// Root unit wrappers per supplier. A unit whose parent goes to the same supplier stays
		/// under its parent; otherwise it becomes a root of its own supplier's list. Returns null
		/// (after telling the user) when a unit resolves to no supplier.
		/// </summary>
		private Dictionary<Supplier, IList<UnitWrapper>> GetUnitsBySupplier(Transaction transaction, ISalesDataContext context)
		{
			var result = new Dictionary<Supplier, IList<UnitWrapper>>();
			var wrappers = new Dictionary<Unit, UnitWrapper>();
			var suppliers = new Dictionary<Unit, Supplier>();
			var comparer = new StringIndexComparer();

			foreach (var unit in transaction.Unit.OrderBy(o => o.Index, comparer))
			{
				var supplier = unit.GetCalculatedSupplier(context);
				if (supplier == null)
				{
					_log.Warning("No supplier found for unit '{0}' of transaction {1}".FormatEx(unit.Name, transaction.TransactionNumber));
					_message.ShowDialog(LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionSender.NoSupplierForUnit", "Text", "No supplier found for unit '{0}'.").FormatEx(unit.Name), MessageType.Error);
					return null;
				}
				suppliers[unit] = supplier;
				wrappers[unit] = new UnitWrapper { Unit = unit };
			}

			foreach (var unit in transaction.Unit.OrderBy(o => o.Index, comparer))
			{
				var supplier = suppliers[unit];
				if (unit.Parent != null && wrappers.ContainsKey(unit.Parent) && suppliers[unit.Parent] == supplier)
				{
					wrappers[unit.Parent].AddChild(wrappers[unit]);
					continue;
				}

				if (!result.ContainsKey(supplier))
					result[supplier] = new List<UnitWrapper>();
				result[supplier].Add(wrappers[unit]);
			}

			if (!result.Any())
			{
				// An order without units still goes to the default supplier.
				var defaultSupplier = context.SupplierRepository.GetDefaultSupplier();
				if (defaultSupplier == null)
				{
					_message.ShowDialog(LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionSender.NoSupplier", "Text", "No supplier found for the order."), MessageType.Error);
					return null;
				}
				result[defaultSupplier] = new List<UnitWrapper>();
			}

			return result;
		}

		/// <summary>
		/// A supplier's sending terms must be accepted before the order is sent. Accepted terms are
		/// kept in the order's supplier metadata (and so sent with the order); the same terms are not
		/// asked again.
		/// </summary>
		private bool AcceptSendingTerms(ISendableOrder order, IEnumerable<SupplierMetadata> metadata, Supplier supplier, ISupplierImpl implementation, ISalesDataContext context)
		{
			var terms = implementation.GetSendingTerms(_log);
			if (string.IsNullOrWhiteSpace(terms))
				return true;

			if (metadata.Any(o => o.Supplier == supplier && o.Key == SupplierMetadata.SendingTermsKey && o.Value == terms))
				return true;

			var question = LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionSender.AcceptSendingTerms", "Text", "Do you accept the sending terms of supplier '{0}'?").FormatEx(supplier.Name);
			var answer = _message.ShowDialog(question + Environment.NewLine + Environment.NewLine + terms, MessageType.Question, CommonButtonTypes.YesNo);
			if (answer != MessageWindowResult.Yes)
			{
				_log.Information("Sending terms of supplier '{0}' were not accepted".FormatEx(supplier.Name));
				return false;
			}

			order.AddOrUpdateSupplierMetadata(context, supplier, SupplierMetadata.SendingTermsKey, terms);
			context.SaveChanges();
			return true;
		}

		/// <summary>
		/// Runs the work on the UI thread while the progress window is shown, so that the supplier
		/// implementations may open dialogs and report windows. Exceptions are logged and shown, and
		/// count as a failure.
		/// </summary>
		private bool RunWithProgress(Func<IProgressContext, bool> work)
		{
			var progressContext = _progress.CreateNewProgress();
			var result = false;
			Action run = () =>
			{
				try
				{
					result = work(progressContext);
				}
				catch (Exception ex)
				{
					_log.Error("Sending failed", ex);
					_message.ShowDialog(ex);
					result = false;
				}
				finally
				{
					progressContext.Finish();
				}
			};

			if (Application.Current == null)
			{
				run();
				return result;
			}

			Application.Current.Dispatcher.BeginInvoke(run, DispatcherPriority.ContextIdle);
			_progress.Show(progressContext);
			return result;
		}
	}
}
