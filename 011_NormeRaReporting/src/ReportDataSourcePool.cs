/*
 * Holds report data in one static dictionary shared by the whole process, keyed by transaction id
 * and data set name. Clear empties all of it.
 */
using System;
using System.Collections.Generic;

namespace NormeRa.Reporting
{
	public static class ReportDataSourcePool
	{
		private static Dictionary<string, object> s_pool = new Dictionary<string, object>();

		public static void Clear()
		{
			s_pool.Clear();
		}
		
		public static void AddOrReplaceDataSource(Guid id, string dataSetName, object dataSource)
		{
			// For example an id and "Rows" join to "<id>,Rows". A repeated add under that key
			// replaces the old value.
			string str = String.Format("{0},{1}", id, dataSetName);
			if (s_pool.ContainsKey(str))
			{
				s_pool.Remove(str);
			}
			s_pool.Add(str, dataSource);
		}

		public static object GetDataSource(Guid id, string dataSetName)
		{
			string str = String.Format("{0},{1}", id, dataSetName);
			if (s_pool.ContainsKey(str))
			{
				return s_pool[str];
			}
			return null;
		}
	}
}
