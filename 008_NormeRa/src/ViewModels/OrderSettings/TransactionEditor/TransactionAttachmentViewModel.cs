/*
 * Wraps one TransactionAttachment for display in the attachments list, exposing its name,
 * upper-case extension, supplier and sent state. Its commands pick a supplier, save the stored
 * bytes to a chosen file, or open them through a temporary file. Supplier changes are saved
 * through the shared data context. Sending is handed to the ITransactionSender given at
 * construction, after which the sent-date text is announced for re-reading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common.UI.MVVM;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Helpers;
using NormeRa.Pricing;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.OrderSettings.TransactionEditor
{
	public class TransactionAttachmentViewModel : ViewModelBase
	{
		private readonly TransactionAttachment _attachment;
		private readonly ISalesDataContext _context;
		private readonly Helpers.ITransactionSender _transactionSender;
		private ICommand _openAttachmentCommand;
		private ICommand _saveAttachmentCommand;
		private ICommand _setSupplierCommand;

		public TransactionAttachmentViewModel(TransactionAttachment attachment, ISalesDataContext context, Helpers.ITransactionSender transactionSender)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			if (transactionSender == null)
			{
				throw new ArgumentNullException("transactionSender");
			}

			_attachment = attachment;
			_context = context;
			_transactionSender = transactionSender;
		}

		public TransactionAttachment TransactionAttachment
		{
			get
			{
				return _attachment;
			}
		}

		public string Extension
		{
			get
			{
				// Path.GetExtension returns null only for a null name and an empty string when
				// there is no extension. The dot is trimmed and the rest upper-cased, so scan.Jpeg
				// gives JPEG, and a name without an extension gives an empty string.
				string extension = Path.GetExtension(_attachment.Filename);
				if (extension != null)
				{
					return extension.Trim('.').ToUpper();
				}
				return null;
			}
		}

		public string Filename
		{
			get
			{
				return _attachment.Filename;
			}
		}

		public string SupplierName
		{
			get
			{
				if (_attachment.Supplier != null)
				{
					return _attachment.Supplier.Name;
				}
				// An asterisk is shown when no supplier is set.
				return "*";
			}
		}

		public string SentDateDisplay
		{
			get
			{
				if (_attachment.SentDate.HasValue)
				{
					// Sent dates are formatted as day.month.two-digit-year with 24-hour time and
					// placed into a localized text; unsent attachments get a separate localized
					// text.
					string sentOn = _attachment.SentDate.Value.ToString("d.M.yy HH:mm");
					return LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionEditorAttachments.AttachmentSentOn", "Text", "Sent on {0}").FormatEx(sentOn);
				}
				return LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionEditorAttachments.AttachmentNotSent", "Text", "Not sent");
			}
		}

		public ICommand SetSupplierCommand
		{
			get
			{
				return this._setSupplierCommand ?? (this._setSupplierCommand = new RelayCommand(new Action<object>(this.SetSupplierCommandExecuted), new Predicate<object>(this.SetSupplierCommandCanExecute), (string)null));
			}
		}

		private void SetSupplierCommandExecuted(object param)
		{
			IEnumerable<Supplier> suppliers = _context.SupplierRepository.GetAllSupplierDefinitions();
			// All supplier definitions are offered in the object selector, shown by their Name
			// column.
			var selectedSuppliers = Services.Get<Common.UI.ServiceLocator.IObjectSelector>().Show(typeof(Supplier), suppliers, new string[] { "Name" }, null, false, false, null, null, null, false);
			// A null or empty selection leaves the supplier unchanged; otherwise only the first
			// selected supplier is used.
			if (selectedSuppliers == null)
			{
				return;
			}
			if (!selectedSuppliers.Any())
				return;

			var supplier = (Supplier)selectedSuppliers.First();

			// The change is saved immediately, then SupplierName is announced so the row shows the
			// new name.
			_attachment.Supplier = supplier;
			_context.SaveChanges();
			OnPropertyChanged("SupplierName");
		}

		private bool SetSupplierCommandCanExecute(object param)
		{
			return true;
		}

		public ICommand SaveAttachmentCommand
		{
			get
			{
				return _saveAttachmentCommand ?? (_saveAttachmentCommand = new RelayCommand(new Action<object>(this.SaveAttachmentCommandExecuted), new Predicate<object>(this.SaveAttachmentCommandCanExecute), (string)null));
			}
		}

		private void SaveAttachmentCommandExecuted(object param)
		{
			// The bytes are read before the save dialog appears. The dialog's filter offers only
			// the attachment's own extension in lower case, for example *.pdf for PDF, and a blank
			// path cancels without writing.
			byte[] data = _attachment.GetAttachment().Data;
			var path = Services.Get<Common.UI.ServiceLocator.IFileChooser>().SaveAs("Attachment|*." + Extension.ToLower());
			if (String.IsNullOrWhiteSpace(path))
				return;
			File.WriteAllBytes(path, data);
		}

		private bool SaveAttachmentCommandCanExecute(object param)
		{
			return true;
		}

		public ICommand OpenAttachmentCommand
		{
			get
			{
				return _openAttachmentCommand ?? (_openAttachmentCommand = new RelayCommand(new Action<object>(this.OpenAttachmentCommandExecuted), new Predicate<object>(this.OpenAttachmentCommandCanExecute), (string)null));
			}
		}

		private void OpenAttachmentCommandExecuted(object param)
		{
			IProgressContext progressPop = Services.Get<IProgress>().CreateNewProgress();
			System.Threading.Tasks.Task.Factory.StartNew(() =>
			{
				try
				{
					progressPop.UpdateProgress(-1);
					byte[] data = _attachment.GetAttachment().Data;
					// GetTempFileName gives a unique name whose extension is replaced with the
					// attachment's, so Process.Start opens the file with the program registered
					// for that type.
					string tempFileName = Path.ChangeExtension(Path.GetTempFileName(), Extension.ToLower());
					File.WriteAllBytes(tempFileName, data);
					// Progress is finished before the viewer starts, so the display closes without
					// waiting on it; on failure, the catch shows the exception and finishes
					// progress instead.
					progressPop.Finish();
					System.Diagnostics.Process.Start(tempFileName);
				}
				catch (Exception ex)
				{
					Services.Get<Common.UI.ServiceLocator.IMessage>().ShowDialog(ex);
					progressPop.Finish();
				}
			});

			Services.Get<IProgress>().Show(progressPop);
		}

		private bool OpenAttachmentCommandCanExecute(object param)
		{
			return true;
		}

		public void SendAttachment()
		{
			// After the sender has handled the attachment, SentDateDisplay is announced so bound
			// views re-read the attachment's SentDate.
			_transactionSender.SendTransactionAttachment(TransactionAttachment, _context);
			OnPropertyChanged("SentDateDisplay");
		}
	}
}
