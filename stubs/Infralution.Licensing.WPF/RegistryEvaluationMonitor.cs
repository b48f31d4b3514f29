// Stand-in for Infralution.Licensing.WPF (licence server client and dialogs): the per-user day counter kept in
// the registry (HKCU\Software\Infralution.Licensing.WPF, one value per monitor key holding the first day of use).
using System;
using System.Globalization;
using Microsoft.Win32;

namespace Infralution.Licensing.WPF
{
    public class RegistryEvaluationMonitor
    {
        private const string RegistryPath = @"Software\Infralution.Licensing.WPF";
        private readonly string _key;

        public RegistryEvaluationMonitor(string key)
        {
            _key = key ?? throw new ArgumentNullException(nameof(key));
        }

        /// <summary>
        /// Days since the first use (or the last reset); the first day counts as day 1.
        /// </summary>
        public int DaysInUse
        {
            get
            {
                using (var registryKey = Registry.CurrentUser.CreateSubKey(RegistryPath))
                {
                    DateTime firstUse;
                    if (!DateTime.TryParseExact(registryKey.GetValue(_key) as string, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out firstUse))
                    {
                        firstUse = DateTime.UtcNow;
                        registryKey.SetValue(_key, firstUse.ToString("o", CultureInfo.InvariantCulture));
                    }
                    return (int)(DateTime.UtcNow - firstUse).TotalDays + 1;
                }
            }
        }

        /// <summary>
        /// Starts the count again from today. The stand-in keeps no trial extensions, so
        /// <paramref name="resetExtension"/> changes nothing more.
        /// </summary>
        public void Reset(bool resetExtension)
        {
            using (var registryKey = Registry.CurrentUser.CreateSubKey(RegistryPath))
                registryKey.SetValue(_key, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
        }
    }
}
