// Stand-in for Infralution.Licensing.WPF (licence server client and dialogs). This stand-in ALWAYS REFUSES:
// no licence file is ever read as valid, no licence is authenticated, installing a licence fails.
using System;

namespace Infralution.Licensing.WPF
{
    public enum AuthenticatedLicenseStatus
    {
        Unauthenticated,
        Authenticated
    }

    /// <summary>
    /// A licence with the data the licence server signed for it. The stand-in never issues one.
    /// </summary>
    public class AuthenticatedLicense
    {
        internal AuthenticatedLicense()
        {
        }

        public AuthenticatedLicenseStatus Status { get; internal set; } = AuthenticatedLicenseStatus.Unauthenticated;

        public string AuthenticationData { get; internal set; }
    }

    /// <summary>
    /// Reads, authenticates and installs licences. The stand-in finds no valid licence and refuses every request.
    /// </summary>
    public class AuthenticatedLicenseProvider
    {
        public AuthenticatedLicenseProvider(string parameters, string licenseFile)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));
            if (licenseFile == null)
                throw new ArgumentNullException(nameof(licenseFile));
        }

        /// <summary>
        /// The installed licence; always null, because no licence file is valid here.
        /// </summary>
        public AuthenticatedLicense GetLicense(bool validate)
        {
            return null;
        }

        /// <summary>
        /// Asks the licence server to authenticate the licence again; refused, so null.
        /// </summary>
        public AuthenticatedLicense Reauthenticate(AuthenticatedLicense license)
        {
            return null;
        }

        public bool IsAuthenticated(AuthenticatedLicense license)
        {
            return false;
        }

        public void InstallLicense(AuthenticatedLicense license)
        {
            throw new InvalidOperationException(RefusedMessage);
        }

        internal const string RefusedMessage = "The licence could not be installed: the licence server refused it.";
    }
}
