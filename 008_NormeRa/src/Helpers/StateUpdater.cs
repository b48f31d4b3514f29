/*
 * Polls the supplier service for the state of a list of transactions on a background timer and
 * hands each round of results to the caller's progress handler. SetIdList fills the queue of ids.
 * Start then launches a BackgroundWorker whose DoWork creates a timer that calls CheckStates after
 * 10 seconds and then every PollFrequency milliseconds. Each CheckStates run loads the
 * transactions, maps the remote state, writes changed statuses back, fills StateResults and
 * signals StatesCheckedEvent, which wakes the worker to report progress. Stop sets both
 * cancellation flags and signals the event, so the loop ends and the timer is disposed.
 * UpdateStatus is a separate one-off check of a single transaction that also stores the ERP state
 * text.
 */
using ZALRIRO.Common.Utils;
using Common.UI.ServiceLocator;
using NormeRa.PelviVan.Data;
using NormeRa.UserManagement;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;


namespace NormeRa.Helpers
{
	/// <summary>
	/// Result of one state check. ErrorDescription is filled only by UpdateStatus.
	/// </summary>
	internal struct ResultStruct
	{
		public Guid Guid { get; set; }
		public Transaction.StatusEnum CurrentStatus;
		public string FuturaPlanStatus;
		public string ErrorDescription;
	}

	/// <summary>
	/// State shared by the caller's thread, the worker loop and the timer callbacks; it is passed
	/// as both the worker argument and the timer state.
	/// </summary>
	internal class StateData
	{
		public ConcurrentQueue<Guid> IdList { get; set; }
		public ConcurrentQueue<ResultStruct> StateResults { get; set; }
		public int PollFrequency { get; set; }
		public AutoResetEvent StatesCheckedEvent { get; set; }
		public TimerCallback CallBack { get; set; }
		public bool IsCancelled { get; set; } 
	}

	internal class StateUpdater
	{
		private BackgroundWorker _backgroundThread;
		private readonly ProgressChangedEventHandler _progressCallBack;
		private readonly IMessage _messageService;
		private readonly ILoginService _loginService;
		private readonly StateData _stateData;

		public StateUpdater(int pollFrequency, ProgressChangedEventHandler callBack, IMessage messageService, ILoginService loginService)
		{
			if (messageService == null) throw new ArgumentNullException("messageService");
			if (loginService == null) throw new ArgumentNullException("loginService");

			_stateData = new StateData();
			_stateData.PollFrequency = pollFrequency;
			_stateData.CallBack = CheckStates;
			_stateData.IsCancelled = false;
			_progressCallBack = callBack;
			_messageService = messageService;
			_loginService = loginService;
		}

		public void SetIdList(IEnumerable<Guid> idList)
		{
			// Replaces the previous queue rather than adding to it. A poll that is already
			// iterating keeps its old reference.
			_stateData.IdList = new ConcurrentQueue<Guid>();
			foreach (var item in idList)
			{
				_stateData.IdList.Enqueue(item);
			}
		}

		public void Start()
		{
			// A second Start while running does nothing. After Stop the field is null, so a new
			// worker is created.
			if (_backgroundThread == null)
			{
				_backgroundThread = new BackgroundWorker();
				_backgroundThread.DoWork += PollBackgroundThread_DoWork;
				_backgroundThread.RunWorkerCompleted += PollBackgroundThread_RunWorkerCompleted;
				_backgroundThread.ProgressChanged += _progressCallBack;
				_backgroundThread.WorkerReportsProgress = true;
				_backgroundThread.WorkerSupportsCancellation = true;
				_backgroundThread.RunWorkerAsync(_stateData);
				// Cleared after launch so that an earlier Stop no longer makes CheckStates skip
				// its work.
				_stateData.IsCancelled = false;
			}
		}

		public void Stop()
		{
			// The worker is woken at once so it sees the cancellation without waiting for a poll.
			_stateData.IsCancelled = true;
			// Needs a worker from Start. The field is null before Start and after Stop.
			_backgroundThread.CancelAsync();
			var checkedEvent = _stateData.StatesCheckedEvent;
			if (checkedEvent != null)
				checkedEvent.Set();
			_backgroundThread.Dispose();
			_backgroundThread = null;
		}

		private void PollBackgroundThread_DoWork(object sender, DoWorkEventArgs e)
		{
			var worker = (BackgroundWorker)sender;
			var data = e.Argument as StateData;

			if (data != null)
			{
				data.StatesCheckedEvent = new AutoResetEvent(false);
				// The first poll runs 10 seconds after start, then every PollFrequency
				// milliseconds. Leaving the using block disposes the timer.
				using (var timer = new System.Threading.Timer(data.CallBack, data, 10000, data.PollFrequency))
				{
					while (!worker.CancellationPending)
					{
						// Blocks until a CheckStates run or Stop sets the event.
						data.StatesCheckedEvent.WaitOne(Timeout.Infinite, false);
						// Checked again after waking, so the signal sent by Stop gives no final
						// report. The report passes the shared StateResults queue itself, which is
						// still null if no round has filled it.
						if (!worker.CancellationPending)
							worker.ReportProgress(100, data.StateResults);
					}
				}
			}
		}

		private void PollBackgroundThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
		}

		private void CheckStates(object pollData)
		{
			var data = pollData as StateData;
			if (data == null)
				return;

			// When cancelled, the queries are skipped, but the event below is still set so the
			// worker can leave its wait.
			if (!data.IsCancelled)
			{
				// This outer catch covers creating the data context and finding the supplier,
				// while the inner one covers the transaction loop. Both only log, so the event is
				// still set afterwards.
				try
				{
				using (var salesDataContext = Services.Get<ISalesDataContext>())
				{
					var supplier = TransactionSender.GetDefaultSupplier(salesDataContext, _messageService, _loginService); 
					// With no ids or no supplier, StateResults is not replaced, so the worker
					// reports the previous round's results again.
					if (data.IdList != null && data.IdList.Count > 0 && supplier != null)
					{
						try
						{
							// A new queue each round, so earlier results are not mixed in.
							data.StateResults = new ConcurrentQueue<ResultStruct>();
							var transactionChanged = false;
							foreach (var id in data.IdList)
							{
								var futuraPlanState = string.Empty;
								var transaction = salesDataContext.TransactionRepository.GetById(id);

								// Missing transactions, and those without a remote TransactionId,
								// are skipped and get no result entry.
								if (transaction != null)
								{
									if (transaction.TransactionId.HasValue)
									{
										var currentState = FromComState(supplier.GetTransactionState(out futuraPlanState, transaction.TransactionId.Value));

										ResultStruct resultStruct = new ResultStruct();
										resultStruct.Guid = transaction.Id;
										resultStruct.CurrentStatus = currentState;
										resultStruct.FuturaPlanStatus = futuraPlanState;
										data.StateResults.Enqueue(resultStruct);

										// Status is stored as an int. Only a real change marks the
										// context for saving, so a round without changes writes
										// nothing.
										if (transaction.Status != (int)currentState)
										{
											transaction.Status = (int)currentState;
											transactionChanged = true;
										}
									}
								}
							}
							if (transactionChanged)
								salesDataContext.SaveChangesSilent();
						}
						catch (Exception e)
						{
							Services.Get<ILogWriter>().Error(e);
						}
					}
				}
				}
				catch (Exception ex)
				{
					Services.Get<ILogWriter>().Error(ex);
				}
			}

			// Wakes the DoWork loop. It is set on every path past the null check, including after
			// failures.
			data.StatesCheckedEvent.Set();
		}

		/// <summary>
		/// Maps the service's communication states to local statuses: Processing becomes
		/// Calculating, Processed becomes Sent, and any unlisted value becomes Unknown.
		/// </summary>
		public static Transaction.StatusEnum FromComState(PelviVan.NormeRaService.TransactionComState state)
		{
			switch (state)
			{
				case PelviVan.NormeRaService.TransactionComState.Queued:
					return Transaction.StatusEnum.Queued;
				case PelviVan.NormeRaService.TransactionComState.Processing:
					return Transaction.StatusEnum.Calculating;
				case PelviVan.NormeRaService.TransactionComState.Processed:
					return Transaction.StatusEnum.Sent;
				case PelviVan.NormeRaService.TransactionComState.CalculationError:
					return Transaction.StatusEnum.CalculationError;
				case PelviVan.NormeRaService.TransactionComState.Error:
					return Transaction.StatusEnum.Error;
				default:
					return Transaction.StatusEnum.Unknown;
			}
		}

		/// <summary>
		/// Checks one transaction at once, outside the polling loop, using a context from the given
		/// factory. Besides Status it updates ErpState and saves once if either changed.
		/// </summary>
		public static ResultStruct UpdateStatus(Guid guid, IMessage messageService, ILoginService loginService, ISalesDataContextFactory salesDataContextFactory)
		{
			ResultStruct resultStruct = new ResultStruct();
			resultStruct.ErrorDescription = string.Empty;

			var futuraPlanState = string.Empty;
			var transactionChanged = false;
			using (var salesDataContext = salesDataContextFactory.Create())
			{
				var supplier = TransactionSender.GetDefaultSupplier(salesDataContext, messageService, loginService);
				try
				{
					var transaction = salesDataContext.TransactionRepository.GetById(guid);

					if (transaction != null)
					{
						if (transaction.TransactionId.HasValue)
						{
							var currentState = FromComState(supplier.GetTransactionState(out futuraPlanState, transaction.TransactionId.Value));

							if (transaction.Status != (int)currentState)
							{
								transaction.Status = (int)currentState;
								transactionChanged = true;
							}
							// Blank or whitespace-only state text is replaced by the localized
							// text for the resource key, with "Not found" as its default.
							if (futuraPlanState == string.Empty || futuraPlanState.Trim() == "")
							{
								futuraPlanState = Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionStatus.NotFound", "Text", "Not found");
							}
							if (transaction.ErpState != futuraPlanState)
							{
								transaction.ErpState = futuraPlanState;
								transactionChanged = true;
							}
							if (transactionChanged)
								salesDataContext.SaveChangesSilent();

							// Guid stays empty when the transaction is missing or has no
							// TransactionId. An empty Guid with an empty ErrorDescription
							// therefore means nothing was checked.
							resultStruct.Guid = transaction.Id;
							resultStruct.CurrentStatus = currentState;
							resultStruct.FuturaPlanStatus = futuraPlanState;
						}
					}
				}
				catch (Exception e)
				{
					// Exceptions inside this try are logged and returned as text in the result
					// instead of propagating.
					var log = Services.Get<ILogWriter>();
					resultStruct.ErrorDescription = e.Message;
					log.Error(e);
				}
				return resultStruct;
			}
		}
	}
}
