using System;
using System.ComponentModel;
using System.Linq;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;

namespace NormeRa.PelviVan.Data.Repositories
{
    internal class GlobalSettingRepository : RepositoryBase<GlobalSetting>, IGlobalSettingRepository
    {
        public GlobalSettingRepository(System.Data.Entity.Core.Objects.ObjectSet<GlobalSetting> objectSet, ISalesDataContext context)
            : base(objectSet, context)
        {
        }

        #region IGlobalSettingRepository Members

        public GlobalSetting GetByKey(string key)
        {
            // SingleOrDefault throws when two settings share a key, so keys must be unique.
            return Query.SingleOrDefault(o => o.Key == key);
        }

        public string GetValueByKey(string key)
        {
            GlobalSetting gSetting = GetByKey(key);

            return gSetting == null ? null : gSetting.Value;
        }

        /// <summary>
        /// A missing key and a value that cannot be converted both log a warning and return
        /// defaultValue, so callers never get an exception.
        /// </summary>
        public T GetValueByKey<T>(string key, T defaultValue = default(T))
        {
            try
            {
                string value = GetValueByKey(key);
                if (value == null)
                {
                    var message = "Could not find global setting with key {0} - returning default value ({1})".FormatEx(key, defaultValue);
                    Services.Get<ILogWriter>().Warning(message);
                    
                    return defaultValue;
                }
                return CastTo<T>(value);
            }
            catch (Exception ex)
            {
                // Failed to cast value to type T - either it's the wrong type
                // originally or it literally cannot be done

                Services.Get<ILogWriter>().Warning(ex);

                return defaultValue;
            }
        }

        internal static T CastTo<T>(string value)
        {
            if (value == null) return default(T);
            // Strings are returned as is, skipping the type converter.
            if (typeof(string) == typeof(T)) return (T) (object) value;
            // Conversion uses the type's TypeConverter in the invariant culture the values are
            // stored in, for example "42" to int 42 or "25.5" to double 25.5 under any UI culture;
            // text the converter rejects throws, which the caller catches.
            return (T) TypeDescriptor.GetConverter(typeof (T)).ConvertFromInvariantString(value);
        }

        #endregion
    }
}
