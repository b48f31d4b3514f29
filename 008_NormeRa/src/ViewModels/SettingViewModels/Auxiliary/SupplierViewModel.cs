/*
 * Wraps a Supplier entity so the settings UI can edit it. The entity constructor copies the fields
 * into bindable properties, and EndEdit writes them back, creating a Supplier with a new Id when
 * there is none. The enabled and visible flags are computed from SupplierType and
 * UseCurrentUserCredentials. Setters of those values therefore call RefreshAllProps, which raises
 * change notifications for every dependent flag. A password chosen in the prompt dialog is held in
 * NewPassword and only reaches the entity in EndEdit. Making a supplier the default sends
 * DefaultSupplierChangedMessage through Messenger, with this instance as the payload.
 */
using System;
using System.Windows.Input;
using Common.UI.MVVM;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    public class SupplierViewModel : ViewModelBase
    {
        private string _name;
        private string _serviceUrl;
        private string _username;
        private string _resellerNumber;
        private string _newPassword;

        public SupplierViewModel()
        {
            // Both strings start out non-null because the EnableSecurity setter calls StartsWith
            // on ServiceUrl, and that would throw on a null value.
            Name = string.Empty;
            ServiceUrl = string.Empty;
        }

        public SupplierViewModel(Supplier supplier)
        {
            // Null values are coalesced before EnableSecurity is assigned further down, so the
            // setter's scheme check has a string to work on.
            Name = supplier.Name ?? string.Empty;
            ServiceUrl = supplier.ServiceUrl ?? string.Empty;
            ResellerNumber = supplier.ResellerNumber;
            Username = supplier.Username;
            UseCurrentUserCredentials = supplier.UseCurrentUserCredentials;
            Supplier = supplier;
            IsDefault = supplier.IsDefault;
            EnableSecurity = supplier.EnableSecurity;
            // The stored short code is cast straight to the enum. A code with no matching member
            // is kept as that number and is not rejected.
            SupplierType = (SupplierType) supplier.SupplierTypeCode;
            DeliveryAddressType = supplier.DeliveryAddressType;
            NoNotificationsForReports = supplier.NoNotificationsForReports;
        }

        public Supplier Supplier { get; private set; }
        
        private SupplierType _supplierType;
        public SupplierType SupplierType
        {
            get { return _supplierType; }
            set
            {
                _supplierType = value;
                OnPropertyChanged("SupplierType");
                RefreshAllProps();
            }
        }

        /// <summary>
        /// Raises change notifications for every flag derived from SupplierType or
        /// UseCurrentUserCredentials. A new flag that depends on either of them must be added here,
        /// or bound controls will keep showing a stale enabled or visible state.
        /// </summary>
        private void RefreshAllProps()
        {
            OnPropertyChanged("IsNormeRaService");
            OnPropertyChanged("IsDeliveryAddressTypeEnabled");
            OnPropertyChanged("IsUseCurrentUserCredentialsEnabled");
            OnPropertyChanged("UseCurrentUserCredentials");
            OnPropertyChanged("IsUsernameEnabled");
            OnPropertyChanged("IsPasswordEnabled");
            OnPropertyChanged("IsResellerNumberEnabled");
            OnPropertyChanged("IsUsernameVisible");
            OnPropertyChanged("IsPasswordVisible");
            OnPropertyChanged("IsResellerNumberVisible");
        }

        public bool IsDeliveryAddressTypeEnabled
        {
            get
            {
                return SupplierType == SupplierType.ReportBased;
            }
        }

        private SupplierDeliveryAddressType _deliveryAddressType;
        public SupplierDeliveryAddressType DeliveryAddressType
        {
            get { return _deliveryAddressType; }
            set
            {
                _deliveryAddressType = value;
                OnPropertyChanged("DeliveryAddressType");
            }
        }

        private bool _enableSecurity;
        public bool EnableSecurity
        {
            get { return _enableSecurity; }
            set
            {
                _enableSecurity = value; 
                OnPropertyChanged("EnableSecurity");
                
                if (value)
                {
                    if (ServiceUrl.StartsWith("http://"))
                    {
                        ServiceUrl = ServiceUrl.Replace("http://", "https://");
                    }
                }
                else
                {
                    if (ServiceUrl.StartsWith("https://"))
                    {
                        ServiceUrl = ServiceUrl.Replace("https://", "http://");
                    }
                }
            }
        }

        private bool _useCurrentUserCredentials;
        public bool UseCurrentUserCredentials
        {
            get { return _useCurrentUserCredentials; }
            set
            {
                // This raises no notification directly. RefreshAllProps includes
                // "UseCurrentUserCredentials" in the names it raises.
                _useCurrentUserCredentials = value;
                RefreshAllProps();
            }
        }

        private bool _noNotificationsForReports;
        public bool NoNotificationsForReports
        {
            get { return _noNotificationsForReports; }
            set
            {
                _noNotificationsForReports = value;
                RefreshAllProps();
            }
        }

        public string NewPassword
        {
            get { return _newPassword; }
            set
            {
                _newPassword = value;
                OnPropertyChanged("NewPassword");
            }
        }

        public string ResellerNumber
        {
            get { return _resellerNumber; }
            set
            {
                _resellerNumber = value;
                OnPropertyChanged("ResellerNumber");
            }
        }

        public string Username
        {
            get { return _username; }
            set
            {
                _username = value;
                OnPropertyChanged("Username");
            }
        }

        public string ServiceUrl
        {
            get { return _serviceUrl; }
            set
            {
                _serviceUrl = value;
                OnPropertyChanged("ServiceUrl");
            }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        /// <summary>
        /// Copies every edited value onto the entity. A model built with the parameterless
        /// constructor gets a new Supplier with a fresh Guid here, so Supplier stays null until the
        /// first EndEdit.
        /// </summary>
        public void EndEdit()
        {
            if (Supplier == null)
            {
                Supplier = new Supplier {Id = Guid.NewGuid()};
            }

            Supplier.Name = Name;
            Supplier.ServiceUrl = ServiceUrl;
            Supplier.UseCurrentUserCredentials = UseCurrentUserCredentials;
            Supplier.Username = Username;
            // A null reseller number is stored as an empty string. Username, by contrast, is
            // copied as it is, even when null.
            Supplier.ResellerNumber = ResellerNumber ?? string.Empty;
            Supplier.IsDefault = IsDefault;
            Supplier.EnableSecurity = EnableSecurity;
            Supplier.SupplierTypeCode = (short) SupplierType;
            Supplier.DeliveryAddressType = DeliveryAddressType;
            Supplier.NoNotificationsForReports = NoNotificationsForReports;

            // A null NewPassword means no new password was chosen, so the entity keeps its
            // existing password. An empty string would overwrite it.
            if (NewPassword != null)
            {
                Supplier.Password = NewPassword;
            }
        }

        private ICommand _setPasswordCommand;

        public ICommand SetPasswordCommand
        {
            get
            {
                return _setPasswordCommand ?? (_setPasswordCommand = new RelayCommand(SetPasswordCommandExecuted, SetPasswordCommandCanExecute));
            }
        }

        /// <summary>
        /// Shows a PasswordPromptViewModel as a modal dialog and reads ProtectedPassword once the
        /// dialog returns. A null result leaves any earlier NewPassword unchanged.
        /// </summary>
        private void SetPasswordCommandExecuted(object param)
        {
            var model = new PasswordPromptViewModel();
            Services.Get<Common.UI.ServiceLocator.IDialog>().ShowDialog(model, 250);
            if (model.ProtectedPassword != null)
            {
                NewPassword = model.ProtectedPassword;
            }
        }

        /// <summary>
        /// The command can always run, so the button is never disabled by this check.
        /// </summary>
        private bool SetPasswordCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// One static message shared by all instances, so listeners get the same key whichever
        /// supplier becomes the default.
        /// </summary>
        public static readonly Message DefaultSupplierChangedMessage = new Message("DefaultSupplierChangedMessage");
        
        private bool _isDefault;

        public bool IsDefault
        {
            get { return _isDefault; }
            set
            {
                // Assigning the current value again does nothing. Only a change from false to true
                // sends the message, so clearing the default sends nothing. This also applies in
                // the entity constructor: loading a default supplier sends the message during
                // construction.
                if (value == _isDefault)
                {
                    return;
                }
                
                _isDefault = value;

                OnPropertyChanged("IsDefault");
                
                if(_isDefault)
                {
                    Messenger.Send(DefaultSupplierChangedMessage, this);
                }
            }
        }

        public bool IsUseCurrentUserCredentialsEnabled
        {
            // Every type except Disabled allows the current-user credentials option.
            get { return !(SupplierType == SupplierType.Disabled); }
        }

        public bool IsNormeRaService
        {
            get { return SupplierType == SupplierType.NormeRaService; }
        }

        public bool IsUsernameEnabled
        {
            // Example: with NormeRaService and UseCurrentUserCredentials false, the field is
            // enabled. Switching UseCurrentUserCredentials to true disables it, and any other type
            // disables it too.
            get { return IsNormeRaService && !UseCurrentUserCredentials; }
        }

        public bool IsPasswordEnabled
        {
            // The password field follows the username field exactly, so the two are always enabled
            // together.
            get { return IsUsernameEnabled; }
        }

        public bool IsUsernameVisible
        {
            get { return IsNormeRaService; }
        }

        public bool IsPasswordVisible
        {
            get { return IsNormeRaService; }
        }

        public bool IsResellerNumberEnabled
        {
            // Unlike the username, the reseller number is editable for any type except Disabled,
            // as long as the current user's credentials are not in use.
            get { return SupplierType != SupplierType.Disabled && !UseCurrentUserCredentials; }
        }

        public bool IsResellerNumberVisible
        {
            get { return !(SupplierType == SupplierType.Disabled); }
        }
    }
}
