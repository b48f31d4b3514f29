/*
 * Chooses the licence implementation. A null or empty floating URI gives LocalLicense, with the
 * config, an optional logger and the message service. Otherwise FloatingLicense uses only
 * SilentWaitingMonitorKey, so the config must be non-null.
 */
using Microsoft.Extensions.Logging;
using ZALRIRO.Common.Utils;
using Common.UI.ServiceLocator;

namespace Common.Licensing
{
    public static class LicenseServiceBuilder
    {
        public static ILicenseService Build(string floatingLicenseServiceUri, LocalLicenseConfig localLicenseConfig)
        {
            if (string.IsNullOrEmpty(floatingLicenseServiceUri))
            {
                return new LocalLicense(localLicenseConfig, Services.TryGet<ILogger>(), Services.Get<IMessage>());
            }

            return new FloatingLicense(floatingLicenseServiceUri, localLicenseConfig.SilentWaitingMonitorKey);
        }
    }
}
