/*
 * Declares the licensing contract the application relies on: status query, license check and
 * release, a details dialog, parsed authentication parameters and per-feature checks, plus two
 * supporting enums.
 */
using System;

namespace Common.Licensing
{
    public interface ILicenseService
    {

        LicenseStatus GetLicenseStatus();
        void ShowLicenseDetailsDialog();
        bool CheckLicense();
        void ReleaseLicense();
        LicenseAuthDataParameters LicenseAuthDataParameters { get; }
        bool IsFeatureEnabled(Guid featureId);
    }

    public enum LicenseStatus
    {
        Trial,
        Registered,
        Floating,
        Error
    }

    enum TrialDialogAction
    {
        Exit,
        Continue,
        InstallLicense
    }
}
