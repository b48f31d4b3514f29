/*
 * Backs the comments tab: the Comments text is copied from the transaction the first time the tab
 * is selected, and every later change is written back to the transaction and saved at once. The
 * tab is read-only when the constructor flag says so or the transaction is not editable.
 */
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.OrderSettings.TransactionEditor
{
	public class CommentsViewModel : TabViewModel
	{
		private readonly Transaction _transaction;
		private readonly ISalesDataContext _context;
		private string _comments;
		private bool _isLoading;
		private readonly bool _isReadOnly;
		private readonly bool _sentTransactionsAreEditable;

		public CommentsViewModel(Transaction transaction, ISalesDataContext context, bool isReadOnly, bool sentTransactionsAreEditable)
		{
			_transaction = transaction;
			_context = context;
			_isReadOnly = isReadOnly;

			_sentTransactionsAreEditable = sentTransactionsAreEditable;
		}

		public override string Display
		{
			get
			{
				return LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionView.TabOrderComments", "Header", "Comments");
			}
		}

		public string Comments
		{
			get
			{
				return _comments;
			}
			set
			{
				if (_comments == value)
				{
					return;
				}
				_comments = value;
				OnPropertyChanged("Comments");

				// _isLoading keeps the first copy made in Load from being written back and saved.
				if (!_isLoading)
				{
					_transaction.Comments = value;
					_context.SaveChanges();
				}
			}
		}

		public bool IsReadOnly
		{
			get
			{
				if (_isReadOnly)
				{
					return true;
				}

				return !_transaction.IsEditable(_sentTransactionsAreEditable, true);
			}
		}

		private void Load()
		{
			// Copies only while Comments is null, so text already edited is not overwritten when
			// the tab is selected again; a transaction with null comments is re-read on each
			// selection.
			if (Comments != null)
			{
				return;
			}

			_isLoading = true;
			Comments = _transaction.Comments;
			_isLoading = false;
		}

		protected override void OnSelected()
		{
			Load();
		}
	}
}
