namespace NormeRa.PelviVan.Data.Repositories
{
    public interface IGlobalSettingRepository : IRepository<GlobalSetting>
    {
        /// <summary>
        /// Returns the stored setting entity, where GetValueByKey returns only its value.
        /// </summary>
        GlobalSetting GetByKey(string key);

        string GetValueByKey(string key);

        /// <summary>
        /// Gets a global setting value by key and converts it to the type specified (the type must be string convertible).
        /// </summary>
        /// <typeparam name="T">The type of the value to retrieve</typeparam>
        /// <param name="key">The global setting key</param>
        /// <param name="defaultValue">the default value, if nothing is returned from the database</param>
        /// <returns>The global setting value converted to the type specified or the default value provided.</returns>
        T GetValueByKey<T>(string key, T defaultValue = default(T));
    }
}
