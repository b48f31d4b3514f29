/*
 * Declares a report manager that lists reports, gives a data source resolver per report definition
 * name, loads and saves against a sales data context, and stores typed settings by string key.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NormeRa.PelviVan.Data;

namespace NormeRa.Reporting
{
    public interface IReportManager
    {
        /// <summary>
        /// Returns all reports
        /// </summary>
        IEnumerable<IReport> Reports { get; }

        IReportDataSourceResolver GetDataSourceResolver(string rdlcName);
        void Save(ISalesDataContext context);
        void Load(ISalesDataContext context);

        void SetSetting<T>(string key, T value);
        T GetSetting<T>(string key, T defaultValue);

        void SetCollectionSetting<T>(string key, IEnumerable<T> value);
        /// <summary>
        /// Collection getters take no default value, unlike GetSetting; setters accept any
        /// IEnumerable&lt;T&gt;, but getters return Collection&lt;T&gt;.
        /// </summary>
        Collection<T> GetCollectionSetting<T>(string key);

        void SetGlobalCollectionSetting<T>(string key, IEnumerable<T> value);
        Collection<T> GetGlobalCollectionSetting<T>(string key);

        void SetGlobalSetting<T>(string key, T value);
        T GetGlobalSetting<T>(string key, T defaultValue);
    }
}
