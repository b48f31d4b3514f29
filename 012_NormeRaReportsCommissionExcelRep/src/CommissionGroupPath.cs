/*
 * Holds a group's own name and the list of its parent names; a null parent list becomes empty.
 */
using System.Collections.Generic;

namespace NormeRa.Reports.Commission.ExcelReports
{
	public class CommissionGroupPath
	{
		public CommissionGroupPath(List<string> parentPath, string ownName)
		{
			ParentPath = parentPath ?? new List<string>();
			OwnName = ownName;
		}

		public List<string> ParentPath { get; set; }
		public string OwnName { get; set; }
	}
}
