/*
 * Resolves per-application folders and creates them before returning the path, so callers can
 * write to them at once. The folders are roaming user data, machine-wide data under a "DB-Manager"
 * folder, temp, and per-assembly UI data under local application data. It also rewrites a value in
 * the executable's applicationSettings and picks file names that don't collide with existing
 * files. The folder methods default the application name to AssemblyTools.AppName.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Xml;
using Common.Utils.Helpers;
using ZALRIRO.Common.Utils.Helpers;

namespace ZALRIRO.Common.Utils
{
    public class IOHelper
    {
        public static string GetUserAppDataPath(string applicationName = null)
        {
            // ??= replaces only null; an empty name passes through, and Path.Combine with an empty
            // segment returns the base folder itself.
            applicationName ??= AssemblyTools.AppName;

            var retVal = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            retVal = Path.Combine(retVal, applicationName);
            if (Directory.Exists(retVal) == false)
            {
                Directory.CreateDirectory(retVal);
            }
            return retVal;
        }

        public static string GetCommonAppDataPath(string applicationName = null)
        {
            applicationName ??= AssemblyTools.AppName;

            // Layout: CommonApplicationData, then DB-Manager, then the application name;
            // CreateDirectory also creates missing parent folders.
            var retVal = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DB-Manager", applicationName);
            if (Directory.Exists(retVal) == false)
            {
                Directory.CreateDirectory(retVal);
            }

            return retVal;
        }

        public static string GetTempPath(string applicationName = null)
        {
            applicationName ??= AssemblyTools.AppName;

            var retVal = Path.Combine(Path.GetTempPath(), applicationName);
            // CreateDirectory does nothing when the folder already exists, so no Exists check is
            // needed.
            Directory.CreateDirectory(retVal);
            return retVal;
        }
        
        public static string GetCurrentExecutableFolder()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }
        
        /// <summary>
        /// Company and title come from the entry assembly, while the GUID comes from the given
        /// assembly. Each assembly thus gets its own folder: LocalApplicationData, then company,
        /// then title, then UIData, then the GUID.
        /// </summary>
        public static string GetUIConfigFolder(Assembly assembly)
        {
            var executingAssembly = Assembly.GetEntryAssembly();
            var companyAttributes =
                executingAssembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), true);
            string company = "DB-Manager";
            if (companyAttributes.Length > 0)
            {
                company = ((AssemblyCompanyAttribute)companyAttributes[0]).Company;
            }
            
            var titleAttributes =
                executingAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), true);
            string title = "Unknown Assembly";
            if (titleAttributes.Length > 0)
            {
                title = ((AssemblyTitleAttribute)titleAttributes[0]).Title;
            }
            
            var retVal = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), company, title);
            
            var guid = ReflectionHelper.GetAssemblyGuid(assembly);
            // A null GUID throws before any folder is created.
            if (guid == null) {
                throw new InvalidOperationException("Assembly [" + assembly.FullName + "] does not have a GUID!");
            }
            
            retVal = Path.Combine(retVal, @"UIData", guid.ToString());
            if (Directory.Exists(retVal) == false)
            {
                Directory.CreateDirectory(retVal);
            }
            return retVal;
        }
        
        private static string GetCurrentExecutableConfigFolder()
        {
            return Path.GetDirectoryName(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath);
        }

        /// <summary>
        /// Edits the configuration file of the executable itself, not per-user settings. The
        /// applicationSettings group must exist and contain a section, because only its first
        /// section is used.
        /// </summary>
        public static void ReplaceApplicationSetting(string key, string value)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var rootConfiguration = (ClientSettingsSection)config.SectionGroups["applicationSettings"].Sections[0];
            var setting = rootConfiguration.Settings.Get(key);
            if (setting == null)
            {
                setting = new SettingElement(key, SettingsSerializeAs.String);
                setting.Value = new SettingValueElement();
                var doc = new XmlDocument();
                setting.Value.ValueXml = doc.CreateElement("value");
                // The value is set as InnerXml and parsed as XML, so characters such as < or &
                // must already be escaped.
                setting.Value.ValueXml.InnerXml = value;
                rootConfiguration.Settings.Add(setting);
                rootConfiguration.SectionInformation.ForceSave = true;
            }
            else
            {
                rootConfiguration.Settings.Remove(setting);
                setting.Value.ValueXml.InnerXml = value;
                rootConfiguration.Settings.Add(setting);
            }

            // RefreshSection drops the cached section, so later ConfigurationManager reads in this
            // process see the saved value.
            config.Save(ConfigurationSaveMode.Full);
            ConfigurationManager.RefreshSection(rootConfiguration.SectionInformation.Name);
        }
        
        /// <summary>
        /// Suffixes always start from the original base name: if report.txt and report_2.txt exist,
        /// the result is report_3.txt. A path that doesn't exist comes back unchanged.
        /// </summary>
        public static string MakeUnique(string filePath)
        {
            var dir = Path.GetDirectoryName(filePath);
            var fileName = Path.GetFileNameWithoutExtension(filePath);
            var fileExtension = Path.GetExtension(filePath);
            var i = 2;
            while (File.Exists(filePath))
            {
                var newFileName = $"{fileName}_{i++}";
                filePath = Path.Combine(dir, newFileName + fileExtension);
            }
            
            return filePath;
        }
    }
}
