using System.Collections.Generic;

namespace NormeRa.Reporting
{
    /// <summary>
    /// Interface to describe reports which can supply data sets known at compile time of the report.
    /// </summary>
    public interface IReportDataSourceResolver
    {
        /// <summary>
        /// Check to ensure the input list of data names are ok for the given report
        /// </summary>
        /// <param name="dataSetNames">The list of data set names</param>
        /// <param name="dataProvider">The data provider to use when generating the report, containing the object graph to report on.</param>
        /// <param name="parameters">report parameters.</param>
        /// <returns>A dictionary binding the input names to their data sources.</returns>
        Dictionary<string, object> ResolveDataSets(IList<string> dataSetNames, INormeRaDataProvider dataProvider, Dictionary<string, object> parameters);

        /// <summary>
        /// The rdlc name which should be use with the implemented report
        /// </summary>
        string RdlcName { get; }
    }
}
