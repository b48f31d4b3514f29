namespace Common.Licensing.Service {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ServiceResponse", Namespace="http://schemas.datacontract.org/2004/07/NormeRa.FloatingLicensing")]
    public enum ServiceResponse {

        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ok,

        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LicenseNotInstalled,

        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MaxUsersReached,

        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AuthServerError,
    }
}

namespace Common.Licensing.Service {

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="FloatingLicenseService.IFloatingLicenseService")]
    public interface IFloatingLicenseService {

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFloatingLicenseService/GetOrRenewLicense", ReplyAction="http://tempuri.org/IFloatingLicenseService/GetOrRenewLicenseResponse")]
        ServiceResponse GetOrRenewLicense(System.Guid clientId);

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFloatingLicenseService/ReleaseLicense", ReplyAction="http://tempuri.org/IFloatingLicenseService/ReleaseLicenseResponse")]
        void ReleaseLicense(System.Guid clientId);

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFloatingLicenseService/InstallServiceLicense", ReplyAction="http://tempuri.org/IFloatingLicenseService/InstallServiceLicenseResponse")]
        bool InstallServiceLicense(string key);

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFloatingLicenseService/UninstallLicense", ReplyAction="http://tempuri.org/IFloatingLicenseService/UninstallLicenseResponse")]
        void UninstallLicense(string key);

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFloatingLicenseService/HasValidLicense", ReplyAction="http://tempuri.org/IFloatingLicenseService/HasValidLicenseResponse")]
        bool HasValidLicense();

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFloatingLicenseService/GetMaxConcurrentUsers", ReplyAction="http://tempuri.org/IFloatingLicenseService/GetMaxConcurrentUsersResponse")]
        int GetMaxConcurrentUsers();

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFloatingLicenseService/GetMaxDatabaseUsers", ReplyAction="http://tempuri.org/IFloatingLicenseService/GetMaxDatabaseUsersResponse")]
        int GetMaxDatabaseUsers();

        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFloatingLicenseService/GetEnabledFeatures", ReplyAction="http://tempuri.org/IFloatingLicenseService/GetEnabledFeaturesResponse")]
        System.Guid[] GetEnabledFeatures();
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class FloatingLicenseServiceClient : System.ServiceModel.ClientBase<IFloatingLicenseService>, IFloatingLicenseService {

        /// <remarks/>
        public FloatingLicenseServiceClient() {
        }

        /// <remarks/>
        public FloatingLicenseServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }

        /// <remarks/>
        public FloatingLicenseServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        /// <remarks/>
        public FloatingLicenseServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        /// <remarks/>
        public FloatingLicenseServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        /// <remarks/>
        public ServiceResponse GetOrRenewLicense(System.Guid clientId) {
            return base.Channel.GetOrRenewLicense(clientId);
        }

        /// <remarks/>
        public void ReleaseLicense(System.Guid clientId) {
            base.Channel.ReleaseLicense(clientId);
        }

        /// <remarks/>
        public bool InstallServiceLicense(string key) {
            return base.Channel.InstallServiceLicense(key);
        }

        /// <remarks/>
        public void UninstallLicense(string key) {
            base.Channel.UninstallLicense(key);
        }

        /// <remarks/>
        public bool HasValidLicense() {
            return base.Channel.HasValidLicense();
        }

        /// <remarks/>
        public int GetMaxConcurrentUsers() {
            return base.Channel.GetMaxConcurrentUsers();
        }

        /// <remarks/>
        public int GetMaxDatabaseUsers() {
            return base.Channel.GetMaxDatabaseUsers();
        }

        /// <remarks/>
        public System.Guid[] GetEnabledFeatures() {
            return base.Channel.GetEnabledFeatures();
        }
    }
}
