using System;
using System.Diagnostics;
using System.ServiceModel;
using Common.Licensing.Service;

namespace NormeRa.FloatingLicenseService
{
    [DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class FloatingLicenseServiceClient : System.ServiceModel.ClientBase<IFloatingLicenseService>, IFloatingLicenseService
    {
        public FloatingLicenseServiceClient()
        {
        }

        public FloatingLicenseServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }

        public FloatingLicenseServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public FloatingLicenseServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public FloatingLicenseServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        
        public Common.Licensing.Service.ServiceResponse GetOrRenewLicense(System.Guid clientId)
        {
            return base.Channel.GetOrRenewLicense(clientId);
        }
        
        public void ReleaseLicense(System.Guid clientId)
        {
            base.Channel.ReleaseLicense(clientId);
        }
        
        public bool InstallServiceLicense(string key)
        {
            return base.Channel.InstallServiceLicense(key);
        }
        
        public void UninstallLicense(string key)
        {
            base.Channel.UninstallLicense(key);
        }
        
        public bool HasValidLicense()
        {
            return base.Channel.HasValidLicense();
        }
        
        public int GetMaxConcurrentUsers()
        {
            return base.Channel.GetMaxConcurrentUsers();
        }
        
        public int GetMaxDatabaseUsers()
        {
            return base.Channel.GetMaxDatabaseUsers();
        }
        
        public System.Guid[] GetEnabledFeatures()
        {
            return base.Channel.GetEnabledFeatures();
        }
    }
}
