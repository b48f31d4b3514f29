using System;

namespace NormeRa.Pricing.Helpers
{
	/// <summary>
	/// Handed to additional-row Python scripts (e.g. groupFusionTotals): indexing it with a group
	/// name, groupFusionTotals["Doors"], returns that group's value.
	/// </summary>
	public class PythonVariableGroup
	{
		private readonly Func<string, double> _getValue;

		public PythonVariableGroup(Func<string, double> getValue)
		{
			_getValue = getValue;
		}

		public double this[string groupName] => _getValue(groupName);
	}
}
