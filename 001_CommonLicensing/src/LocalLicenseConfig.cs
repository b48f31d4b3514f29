/*
 * Immutable set of six strings that configure local licensing. Each one is required to be non-null
 * at construction, though empty strings are accepted. Values are exposed through properties with
 * private setters, so they cannot change after construction. LicenseServiceBuilder passes the
 * whole object to LocalLicense. For the floating licence it uses SilentWaitingMonitorKey alone,
 * which FloatingLicense in turn hands to RegistryEvaluationMonitor as the password for its offline
 * day counter.
 */
using System;

namespace Common.Licensing
{
    public class LocalLicenseConfig
    {
        public string LicenseParameters { get; private set; }
        public string LicenseAuthenticationUri { get; private set; }
        public string LicenseFolder { get; private set; }
        public string LicenseFileName { get; private set; }
        public string EvaluationMonitorKey { get; private set; }
        public string SilentWaitingMonitorKey { get; private set; }

        public LocalLicenseConfig(string licenseParameters, string licenseAuthenticationUri,
                                  string licenseFolder, string licenseFileName,
                                  string evaluationMonitorKey,
                                  string silentWaitingMonitorKey)
        {
            // Every argument is validated before any property is assigned, and each exception
            // names the offending parameter.
            if (licenseParameters == null) throw new ArgumentNullException("licenseParameters");
            if (licenseAuthenticationUri == null) throw new ArgumentNullException("licenseAuthenticationUri");
            if (licenseFolder == null) throw new ArgumentNullException("licenseFolder");
            if (licenseFileName == null) throw new ArgumentNullException("licenseFileName");
            if (evaluationMonitorKey == null) throw new ArgumentNullException("evaluationMonitorKey");
            if (silentWaitingMonitorKey == null) throw new ArgumentNullException("silentWaitingMonitorKey");
            LicenseParameters = licenseParameters;
            LicenseAuthenticationUri = licenseAuthenticationUri;
            LicenseFolder = licenseFolder;
            LicenseFileName = licenseFileName;
            EvaluationMonitorKey = evaluationMonitorKey;
            SilentWaitingMonitorKey = silentWaitingMonitorKey;
        }
    }
}
