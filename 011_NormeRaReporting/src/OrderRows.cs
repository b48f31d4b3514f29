/*
 * Resolves the data sets of the order rows report. The order guid from the report parameters keys
 * three pool lookups, and each result is returned as stored, or null for a name never added to
 * ReportDataSourcePool.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using NormeRa.Reporting.Proxies;

namespace NormeRa.Reporting
{
	[Export(typeof(IReportDataSourceResolver))]
	public class OrderRows : IReportDataSourceResolver
	{	
		public virtual string RdlcName
		{
			get { return "OrderRows"; }
		}

		public Dictionary<string, object> ResolveDataSets(
			IList<string> dataSetNames, INormeRaDataProvider dataProvider, Dictionary<string, object> parameters)
		{
			var result = new Dictionary<string, object>();
			// Single requires exactly one value, and new Guid throws on a null or malformed
			// string.
			string orderGuid = (string) ((IEnumerable<object>) parameters["OrderGuid"]).Single();
			var workingId = new Guid(orderGuid);
			
			result.Add("Rows", ReportDataSourcePool.GetDataSource(workingId, "Rows"));
			result.Add("StructureNumberListings", ReportDataSourcePool.GetDataSource(workingId, "StructureNumberListings"));
			result.Add("TotalPrice", ReportDataSourcePool.GetDataSource(workingId, "TotalPrice"));
			
			return result;
		}
	}
}
