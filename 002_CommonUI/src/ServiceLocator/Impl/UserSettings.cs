/*
 * Serves user settings as section-and-key string pairs by passing every read and write straight to
 * the INI file supplied at construction.
 */
using Common.Utils;

namespace Common.UI.ServiceLocator.Impl
{
    public class UserSettings : IUserSettings
    {
        private readonly IniFile _iniFile;

        public UserSettings(IniFile iniFile)
        {
            _iniFile = iniFile;
        }

        public string Get(string section, string key)
        {
            // What a missing section or key returns is left to TryReadValue.
            return _iniFile.TryReadValue(section, key);
        }

        public void Set(string section, string key, string value)
        {
            _iniFile.WriteValue(section, key, value);
        }
    }
}
