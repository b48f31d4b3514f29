/*
 * Lists the reports the current license allows and keeps the current user's settings and the
 * global settings in memory between Load and Save. Reports and data source resolvers are filled
 * through MEF ImportMany. Load reads the user's settings and all global settings into lists; the
 * Get and Set methods work only on those lists, converting values to and from invariant strings,
 * and record removals in separate deletion lists. Save then deletes the recorded rows, adds new
 * ones, copies changed values and saves the context.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using Common.Licensing;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.Reporting;
using NormeRa.Licencing;

namespace NormeRa.Helpers
{
    public class ReportManager : IReportManager
    {
        #region Ctor

        public ReportManager(Guid currentUserId, ILicenseService licenseService)
        {
            _currentUserId = currentUserId;
            _licenseService = licenseService;           
        }

        #endregion //Ctor

        #region IReportManager Members

        public IEnumerable<IReport> Reports
        {
            get
            {
                // Reports come in OrderHint order; a report is returned if it needs no license, if
                // its own GUID is an enabled feature, or if it is the one report admitted by the
                // GarretraExtraReports feature.
                foreach (var report in _reports.OrderBy(o => o.OrderHint))
                {
                    if (!report.IsLicensed
                        || _licenseService.IsFeatureEnabled(report.ReportGuid)
                        || (_licenseService.IsFeatureEnabled(Features.GarretraExtraReports) && report.ReportGuid == new Guid("8676c81f-8e6c-41c1-ae54-fb82827fd8ec")))
                        yield return report;
                }
            }
        }

        public IReportDataSourceResolver GetDataSourceResolver(string rdlcName)
        {
            // Matched by RDLC name; null when none matches, and an exception if two resolvers
            // share the name.
            return _reportDataSourceResolvers.SingleOrDefault(o => o.RdlcName == rdlcName);
        }

        public void Save(ISalesDataContext context)
        {
            bool createdContext = false;

            // With no context given, one is created here and disposed at the end; a passed-in
            // context stays owned by the caller.
            if (context == null)
            {
                context = Services.Get<ISalesDataContext>();
                createdContext = true;
            }

            var user = context.GetQuery<User>().Single(o => o.Id == _currentUserId);

            // Deletions run first, so removed rows are neither updated nor re-added below.
            var allIdsToDelete = _deletedUserSettings.Select(o => o.Id).ToList(); // copy it because it'll change

            foreach (var userSetting in context.GetQuery<UserSetting>().Where(o => allIdsToDelete.Contains(o.Id)))
                context.DeleteObject(userSetting);

            _userSettings.RemoveAll(o => _deletedUserSettings.Contains(o));
            _deletedUserSettings.Clear();

            foreach (var userSetting in _userSettings)
            {
                // New user settings are recognized by an empty Id, since CreateUserSetting leaves
                // it unset; they get an Id and the user here. Existing ones copy their Value onto
                // the user's tracked row, which must be among user.UserSetting or Single throws.
                if (userSetting.Id == Guid.Empty)
                {
                    userSetting.Id = Guid.NewGuid();
                    userSetting.User = user;
                    context.AddObject(userSetting);
                }
                else
                {
                    var ourUs = user.UserSetting.Single(o => o.Id == userSetting.Id);

                    if (ourUs.Value != userSetting.Value)
                        ourUs.Value = userSetting.Value;
                }
            }

            var allIdsToDelete2 = _deletedGlobalSettings.Select(o => o.Id).ToList(); // copy it because it'll change

            foreach (var globalSetting in context.GetQuery<GlobalSetting>().Where(o => allIdsToDelete2.Contains(o.Id)))
                context.DeleteObject(globalSetting);

            _globalSettings.RemoveAll(o => allIdsToDelete2.Contains(o.Id));
            _deletedGlobalSettings.Clear();

            // Global settings get their Id when created, so new ones are found by their absence
            // from this database list rather than by an empty Id.
            var exGlobalSettings = context.GetQuery<GlobalSetting>().ToList();

            foreach (var globalSetting in _globalSettings)
            {
                var dbObject = exGlobalSettings.FirstOrDefault(o => o.Id == globalSetting.Id);

                if (dbObject == null)
                    context.AddObject(globalSetting);
                else if (dbObject.Value != globalSetting.Value)
                    dbObject.Value = globalSetting.Value;
            }

            context.SaveChangesSilent();

            if (createdContext)
                context.Dispose();
        }

        /// <summary>
        /// Must run before any Get or Set call; until then the setting lists are null.
        /// </summary>
        public void Load(ISalesDataContext context)
        {
            var user = context.GetQuery<User>().Single(o => o.Id == _currentUserId);

            _userSettings = user.UserSetting.ToList();
            _globalSettings = context.GetQuery<GlobalSetting>().ToList();
        }

        /// <summary>
        /// A collection setting is stored as one row per value under the same key. New values are
        /// diffed against stored ones: existing {A, B} set to {B, C} adds a row for C and marks A's
        /// row for deletion; Except collapses duplicates. Removed rows stay in the list, and so in
        /// GetCollectionSetting results, until Save.
        /// </summary>
        public void SetCollectionSetting<T>(String key, IEnumerable<T> values)
        {
            var existingCollection = GetCollectionSetting<T>(key);
            var valuesArray = values as T[] ?? values.ToArray();
            var newValues = valuesArray.Except(existingCollection).ToList();
            var removedValues = existingCollection.Except(valuesArray);

            foreach (var v in newValues)
            {
                CreateUserSetting(key, false).Value = ConvertToDatabaseString(v);
            }

            foreach (var v in removedValues)
            {
                // Throws if two rows share this key and value.
                var us = FindExact(key, v);

                if (us != null)
                    _deletedUserSettings.Add(us);
            }
        }

        /// <summary>
        /// Same diff as SetCollectionSetting, applied to the global settings list.
        /// </summary>
        public void SetGlobalCollectionSetting<T>(String key, IEnumerable<T> values)
        {
            var existingCollection = GetGlobalCollectionSetting<T>(key);
            var valuesArray = values as T[] ?? values.ToArray();
            var newValues = valuesArray.Except(existingCollection).ToList();
            var removedValues = existingCollection.Except(valuesArray);

            foreach (var v in newValues)
            {
                CreateGlobalSetting(key).Value = ConvertToDatabaseString(v);
            }

            foreach (var v in removedValues)
            {
                var us = FindExactGlobal(key, v);

                if (us != null)
                    _deletedGlobalSettings.Add(us);
            }
        }

        public Collection<T> GetCollectionSetting<T>(String key)
        {
            var result = new Collection<T>();

            foreach (var us in _userSettings.Where(o => o.Key == key))
            {
                result.Add(ConvertFromDatabaseString<T>(us.Value));
            }

            return result;
        }

        public Collection<T> GetGlobalCollectionSetting<T>(String key)
        {
            var result = new Collection<T>();

            foreach (var us in _globalSettings.Where(o => o.Key == key))
            {
                result.Add(ConvertFromDatabaseString<T>(us.Value));
            }

            return result;
        }

        /// <summary>
        /// Returns the first row with the key, or defaultValue when there is none.
        /// </summary>
        public T GetSetting<T>(String key, T defaultValue)
        {
            var us = _userSettings.FirstOrDefault(o => o.Key == key);

            if (us == null)
                return defaultValue;

            return ConvertFromDatabaseString<T>(us.Value);
        }

        public void SetSetting<T>(String key, T value)
        {
            // Rows created here are marked IsSingle true; rows created for collection values get
            // false.
            var us = _userSettings.FirstOrDefault(o => o.Key == key) ?? CreateUserSetting(key, true);
            us.Value = ConvertToDatabaseString(value);
        }

        public T GetGlobalSetting<T>(String key, T defaultValue)
        {
            var gs = _globalSettings.FirstOrDefault(o => o.Key == key);

            if (gs == null)
                return defaultValue;

            return ConvertFromDatabaseString<T>(gs.Value);
        }

        public void SetGlobalSetting<T>(String key, T value)
        {
            var gs = _globalSettings.FirstOrDefault(o => o.Key == key) ?? CreateGlobalSetting(key);
            gs.Value = ConvertToDatabaseString(value);
        }

        #endregion //IReportManager Members

        #region Private Methods

        private UserSetting CreateUserSetting(String key, Boolean isSingle)
        {
            var us = new UserSetting();
            us.Key = key;
            us.IsSingle = isSingle;
            _userSettings.Add(us);
            return us;
        }

        private GlobalSetting CreateGlobalSetting(String key)
        {
            var gs = new GlobalSetting();
            gs.Key = key;
            gs.Id = Guid.NewGuid();
            _globalSettings.Add(gs);
            return gs;
        }

        private static String ConvertToDatabaseString<T>(T value)
        {
            // Uses the type's TypeDescriptor converter with the invariant culture, e.g. the int 5
            // becomes "5" regardless of regional settings.
            return TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value);
        }

        private static T ConvertFromDatabaseString<T>(String value)
        {
            var converter = TypeDescriptor.GetConverter(typeof(T));

            try
            {
                return (T) converter.ConvertFromInvariantString(value);
            }
            catch (FormatException)
            {
                // A value the converter cannot parse yields default(T), e.g. 0 for int; other
                // converter exceptions propagate.
                return default(T);
            }
        }

        private UserSetting FindExact<T>(String key, T value)
        {
            var stringValue = ConvertToDatabaseString(value);
            return _userSettings.SingleOrDefault(o => o.Key == key && o.Value == stringValue);
        }

        private GlobalSetting FindExactGlobal<T>(String key, T value)
        {
            var stringValue = ConvertToDatabaseString(value);
            return _globalSettings.SingleOrDefault(o => o.Key == key && o.Value == stringValue);
        }

        #endregion //Private Methods

        #region Fields

        private readonly Guid _currentUserId;
        private readonly ILicenseService _licenseService;
        private List<UserSetting> _userSettings;
        private List<GlobalSetting> _globalSettings;
        private readonly List<UserSetting> _deletedUserSettings = new List<UserSetting>();
        private readonly List<GlobalSetting> _deletedGlobalSettings = new List<GlobalSetting>();

        /// <summary>
        /// Filled by MEF composition; Reports and GetDataSourceResolver read these sequences.
        /// </summary>
        [ImportMany]
        private IEnumerable<IReport> _reports;

        [ImportMany]
        private IEnumerable<IReportDataSourceResolver> _reportDataSourceResolvers; 

        #endregion //Fields
    }
}
