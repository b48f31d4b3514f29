/*
 * Backs the attachments tab of a transaction editor: it lists the transaction's attachments as
 * TransactionAttachmentViewModel rows and offers delete, send and add commands, where delete and
 * send take one row as the command parameter. The row list is rebuilt from the transaction each
 * time the tab is selected. Delete and add change both the transaction and that list, and save
 * through the shared data context. Adding checks the chosen file, then stores it on a background
 * task behind a progress display. Read-only mode disables delete and add, while send is enabled
 * only for a sent transaction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Helpers;
using NormeRa.Helpers;
using NormeRa.Pricing;
using NormeRa.Pricing.Database;
using NormeRa.UserManagement;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.OrderSettings.TransactionEditor
{
	public class AttachmentsViewModel : TabViewModel
	{
		private readonly Transaction _transaction;
		private readonly ISalesDataContext _context;
		private readonly bool _isReadOnly;
		/// <summary>
		/// Null until the tab is first selected; OnSelected then replaces it with a fresh list.
		/// </summary>
		private ObservableCollection<TransactionAttachmentViewModel> _attachmentViewModels;
		private ICommand _deleteAttachmentCommand;
		private ICommand _addAttachmentCommand;
		private ICommand _sendAttachmentCommand;

		public AttachmentsViewModel(Transaction transaction, ISalesDataContext context, bool isReadOnly)
		{
			if (transaction == null)
			{
				throw new ArgumentNullException("transaction");
			}

			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			_transaction = transaction;
			_context = context;
			_isReadOnly = isReadOnly;
		}

		public override string Display
		{
			get
			{
				return LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionEditorAttachments.Display", "Header", "Attachments");
			}
		}

		public bool IsReadOnly
		{
			get { return _isReadOnly; }
		}

		/// <summary>
		/// Rebuilds the list on every selection rather than caching it, so the rows follow the
		/// transaction's current Attachments; each row gets the ITransactionSender from the service
		/// locator.
		/// </summary>
		protected override void OnSelected()
		{
			AttachmentViewModels =
				new ObservableCollection<TransactionAttachmentViewModel>(
				_transaction.Attachments.Select(attachment =>
						new TransactionAttachmentViewModel(attachment, _context, Services.Get<Helpers.ITransactionSender>())));
		}

		public ObservableCollection<TransactionAttachmentViewModel> AttachmentViewModels
		{
			get
			{
				return _attachmentViewModels;
			}
			private set
			{
				_attachmentViewModels = value;
				OnPropertyChanged("AttachmentViewModels");
			}
		}

		public bool ShowSendCommands
		{
			get
			{
				return Services.Get<IPublicSettings>().SendFunctionalityEnabled;
			}
		}

		public ICommand DeleteAttachmentCommand
		{
			get
			{
				return _deleteAttachmentCommand ?? (_deleteAttachmentCommand = new RelayCommand(DeleteAttachmentCommandExecuted, DeleteAttachmentCommandCanExecute));
			}
		}

		private void DeleteAttachmentCommandExecuted(object param)
		{
			var attachment = param as TransactionAttachmentViewModel;
			if (attachment == null)
			{
				return;
			}

			// The entity is removed and saved before the row is dropped, so if RemoveAttachment or
			// SaveChanges throws, the row stays in the list.
			_transaction.RemoveAttachment(_context, attachment.TransactionAttachment);
			_context.SaveChanges();

			AttachmentViewModels.Remove(attachment);
		}

		private bool DeleteAttachmentCommandCanExecute(object param)
		{
			if (IsReadOnly)
			{
				return false;
			}

			return param is TransactionAttachmentViewModel;
		}

		public ICommand SendAttachmentCommand
		{
			get
			{
				return _sendAttachmentCommand ?? (_sendAttachmentCommand = new RelayCommand(SendAttachmentCommandExecuted, SendAttachmentCommandCanExecute));
			}
		}

		private void SendAttachmentCommandExecuted(object param)
		{
			var attachment = param as TransactionAttachmentViewModel;
			if (attachment == null)
			{
				return;
			}

			attachment.SendAttachment();
		}

		private bool SendAttachmentCommandCanExecute(object param)
		{
			if (!(param is TransactionAttachmentViewModel))
			{
				return false;
			}
			// Send ignores IsReadOnly, unlike delete and add, and is allowed only once the
			// transaction itself reports IsSent.
			return _transaction.IsSent;
		}

		public ICommand AddAttachmentCommand
		{
			get
			{
				return _addAttachmentCommand ?? (_addAttachmentCommand = new RelayCommand(AddAttachmentCommandExecuted, AddAttachmentCommandCanExecute));
			}
		}

		public string AttachmentLimitationsText
		{
			get
			{
				// The 1 and 4 put into this text match the byte limit checked in
				// AddAttachmentCommandExecuted and the count limit in
				// AddAttachmentCommandCanExecute, so changing one without the other makes the
				// message disagree with the checks.
				return LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionEditorAttachments.AttachmentLimitationsText", "Text", "File size limit: {0} megabyte(s); max number of attachments: {1}").FormatEx(1L, 4);
			}
		}

		private void AddAttachmentCommandExecuted(object param)
		{
			string file = Services.Get<IFileChooser>().ChooseFile("All attachable files (PDF, JPG, PNG)|*.pdf;*.jpg;*.jpeg;*.png|PDF Documents|*.pdf|JPEG Images|*.jpg;*.jpeg|PNG Images|*.png");
			// A blank result, or a path that does not exist, ends the command without any message.
			if (string.IsNullOrWhiteSpace(file) || !File.Exists(file))
			{
				return;
			}

			var fileInfo = new FileInfo(file);
			if (!fileInfo.Exists)
			{
				string fileDoesNotExist = LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionEditorAttachments.FileDoesNotExist", "Text", "File does not exist!");
				Services.Get<Common.UI.ServiceLocator.IMessage>().ShowDialog(fileDoesNotExist);
				return;
			}

			// 1L * 1024 * 1024 is 1,048,576 bytes: a file of exactly that size passes, and one
			// byte more is rejected.
			if (fileInfo.Length > 1L * 1024 * 1024)
			{
				string fileTooLarge = LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionEditorAttachments.FileTooLarge", "Text", "File is too large. The maximum file size is: {0} megabyte(s).");
				Services.Get<Common.UI.ServiceLocator.IMessage>().ShowDialog(fileTooLarge.FormatEx(1L));
				return;
			}

			// Only the file name is compared, without its folder, using string ==, so
			// C:\a\scan.pdf and D:\b\scan.pdf clash, while Scan.pdf and scan.pdf do not.
			if (_transaction.Attachments.Any(o => o.Filename == Path.GetFileName(file)))
			{
				string fileWithSameName = LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionEditorAttachments.FileWithSameNameAlreadyExists", "Text", "File with the same name already exists.");
				Services.Get<Common.UI.ServiceLocator.IMessage>().ShowDialog(fileWithSameName.FormatEx(1L));
				return;
			}

			// These locals are written by the background lambda and read after the progress
			// display returns; attachment stays null if storing failed.
			TransactionAttachment attachment = null;
			Exception addError = null;
			IProgressContext progressPop = Services.Get<IProgress>().CreateNewProgress();
			Task.Factory.StartNew(() =>
			{
				try
				{
					progressPop.UpdateProgress(-1);
					// The file is stored through DbFileRepository, and a new TransactionAttachment
					// is linked to it and to the transaction; the closing SaveChanges stores the
					// attachment with that link.
					DbFile dbFile = _context.DbFileRepository.AddFile(file);

					attachment = _context.CreateObject<TransactionAttachment>();
					attachment.Id = Guid.NewGuid();
					attachment.SetAttachment(dbFile);
					attachment.Filename = Path.GetFileName(file);
					attachment.Transaction = _transaction;
					_transaction.Attachments.Add(attachment);
					_context.SaveChanges();
				}
				catch (Exception ex)
				{
					addError = ex;
				}
				finally
				{
					// The finally block ends the progress display on success and on failure alike.
					progressPop.Finish();
				}
			});
			Services.Get<IProgress>().Show(progressPop);

			// An exception from storing is shown by its message, and no row is added.
			if (addError != null)
			{
				Services.Get<Common.UI.ServiceLocator.IMessage>().ShowDialog(addError.Message);
				return;
			}

			if (attachment != null)
			{
				AttachmentViewModels.Add(new TransactionAttachmentViewModel(attachment, _context, Services.Get<Helpers.ITransactionSender>()));
			}
		}

		private bool AddAttachmentCommandCanExecute(object param)
		{
			if (IsReadOnly)
			{
				return false;
			}

			// Adding is allowed while fewer than 4 rows exist: with 3 rows the command is enabled,
			// and the fourth add brings Count to 4, which disables it. The count comes from
			// AttachmentViewModels, which OnSelected fills.
			return AttachmentViewModels.Count < 4;
		}
	}
}
