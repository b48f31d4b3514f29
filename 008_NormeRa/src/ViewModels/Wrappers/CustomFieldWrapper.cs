/*
 * Binds one general-text field of a transaction to the UI and writes every change straight to the
 * data context. The constructor takes the field definition, the transaction and an optional
 * existing GeneralTextValue. For selection fields it builds the possible values sorted by value,
 * and puts the stored value at the top if it is not among them. After construction, each accepted
 * change of Value calls Save, which creates the value entity when first needed, fills its links
 * and calls SaveChanges. DateValue reads and writes Value as an invariant-culture date. The file
 * also declares LoadOrdersTransactionMetadata, a plain holder of transaction list fields.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Common.UI.MVVM;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Helpers;
using ViewModelBase = Common.UI.MVVM.ViewModelBase;

namespace NormeRa.ViewModels.Wrappers
{
    public class CustomFieldWrapper : ViewModelBase
    {
        private GeneralText _generalText;
        private Transaction _transation;
        private GeneralTextValue _generalTextValue;
        private string _value = string.Empty;
        private readonly ISalesDataContext _context;
        /// <summary>
        /// True for the whole constructor, so setting Value there does not call Save.
        /// </summary>
        private readonly bool _isLoading;
        private ObservableCollection<PossibleValueWrapper> _possibleValues;
        private ICommand _clearValueCommand;


        /// <summary>
        /// value may be null; Value then stays empty and Save creates the entity on the first edit.
        /// isReadOnly is only stored in IsReadOnly.
        /// </summary>
        public CustomFieldWrapper(GeneralText genText, Transaction transaction, GeneralTextValue value, ISalesDataContext context, bool doNotShowException, bool isReadOnly)
        {
            if (genText == null) { throw new ArgumentNullException("genText"); }
            if (transaction == null) { throw new ArgumentNullException("transaction"); }
            if (context == null) { throw new ArgumentNullException("context"); }

            _isLoading = true;
            _context = context;

            Transaction = transaction;
            GeneralTextValue = value;
            IsReadOnly = isReadOnly;
            // Value is set while _isLoading is true, so loading an existing value writes nothing
            // back.
            if (GeneralTextValue != null)
            { Value = GeneralTextValue.Value; }

            GeneralText = genText;

            if (GeneralText.FieldType == FieldType.Selection)
            {
                var possibleValues = GeneralText.GeneralTextPossibleValues
                                                .OrderBy(o => o.Value)
                                                .Select(o => new PossibleValueWrapper { Value = o.Value })
                                                .ToList();
                PossibleValues = new ObservableCollection<PossibleValueWrapper>(possibleValues);
                // A stored value that is not among the defined options is kept visible. Example:
                // stored "B" with options "A" and "C" gives the list "B", "A", "C", with "B"
                // marked IsException unless doNotShowException is true.
                if (!String.IsNullOrWhiteSpace(Value)
                    && PossibleValues.All(o => o.Value != Value))
                {
                    var isException = !doNotShowException;
                    PossibleValues.Insert(0, new PossibleValueWrapper { Value = Value, IsException = isException });
                }
            }

            _isLoading = false;
        }

        public DateTime? DateValue
        {
            get
            {
                DateTime dt;
                // Value is parsed with the invariant culture; an empty or unparseable value gives
                // null.
                if (DateTime.TryParse(Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                { return dt; }
                return (DateTime?)null;
            }
            set
            {
                // Null is ignored, so a date cannot be cleared through DateValue;
                // ClearValueCommand clears Value instead.
                if (value == null)
                { return; }
                Value = value.Value.ToString(CultureInfo.InvariantCulture);
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                // An unchanged or null value is ignored, so nothing is saved twice. DateValue is
                // also notified because it is derived from Value.
                if (_value == value || value == null)
                { return; }
                _value = value;
                OnPropertyChanged("Value");
                OnPropertyChanged("DateValue");
                Save();
            }
        }

        public void Save()
        {
            // Skipped during construction.
            if (_isLoading)
            { return; }

            if (GeneralTextValue == null)
            {
                // The value entity is created on the first save of a field that had none.
                GeneralTextValue = _context.CreateObject<GeneralTextValue>();
            }

            GeneralTextValue.GeneralText = GeneralText;
            GeneralTextValue.Transaction = Transaction;
            GeneralTextValue.Value = Value ?? String.Empty;
            // An existing Id is kept; only a new entity with an empty Id gets a fresh one.
            if (GeneralTextValue.Id == Guid.Empty)
            { GeneralTextValue.Id = Guid.NewGuid(); }

            // Each edit is persisted immediately rather than at a later commit step.
            _context.SaveChanges();
        }

        public FieldType FieldType
        {
            get { return GeneralText.FieldType; }
        }

        public ObservableCollection<PossibleValueWrapper> PossibleValues
        {
            get { return _possibleValues; }
            set
            {
                _possibleValues = value;
                OnPropertyChanged("PossibleValues");
            }
        }

        public Transaction Transaction
        {
            get { return _transation; }
            set
            {
                _transation = value;
                OnPropertyChanged("Transaction");
            }
        }

        public GeneralText GeneralText
        {
            get { return _generalText; }
            set
            {
                _generalText = value;
                OnPropertyChanged("GeneralText");
            }
        }

        public GeneralTextValue GeneralTextValue
        {
            get { return _generalTextValue; }
            set
            {
                _generalTextValue = value;
                OnPropertyChanged("GeneralTextValue");
            }
        }

        public bool IsReadOnly { get; set; }

        public ICommand ClearValueCommand
        {
            get
            {
                return _clearValueCommand ??
                       (_clearValueCommand = new RelayCommand(ClearValueCommandExecuted,
                                                             ClearValueCommandCanExecute));
            }
        }

        private void ClearValueCommandExecuted(object param)
        {
            // Setting an empty string saves it as the value; if Value is already empty, the setter
            // returns and nothing is saved.
            Value = "";
        }

        private bool ClearValueCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// IsException marks a stored value that is not among the field's defined options.
        /// </summary>
        public class PossibleValueWrapper
        {
            public bool IsException { get; set; }
            public string Value { get; set; }
        }
    }

    public class LoadOrdersTransactionMetadata
    {
        public Guid Id { get; set; }
        public long TransactionNumber { get; set; }
        public Int32 Order { get; set; }
        public Int32 Status { get; set; }
        public DateTime DateAdded { get; set; }
        public string Name { get; set; }
        public Boolean IsDeleted { get; set; }
        public TransactionState State { get; set; }
        public Nullable<DateTime> LastOpened { get; set; }
        public string CustomerName { get; set; }
        public string TransactionUnionName { get; set; }
        public Nullable<DateTime> TransactionUnionLastOpened { get; set; }
        public Nullable<DateTime> TransactionUnionDateAdded { get; set; }
        public Nullable<Guid> ParentTransactionUnionId { get; set; }
        public Nullable<Guid> MainTransactionInUnionId { get; set; }
        public string OwnerUsername { get; set; }
    }
}
