/*
 * Reads and writes string settings, each addressed by a section and key pair.
 */
namespace Common.Utils
{
    public interface IUserSettings
    {
        string Get(string section, string key);
        void Set(string section, string key, string value);
    }
}
