/*
 * Orders dotted numeric strings segment by segment as integers, so "1.9" sorts before "1.10"; a
 * segment that is not a number counts as -1.
 */
using System.Collections.Generic;
using System.Linq;

namespace NormeRa.Helpers
{
	public class StringIndexComparer : IComparer<string>
	{
		public int Compare(string x, string y)
		{
			if (x == y)
				return 0;

			var xValues = StrToInts(x);
			var yValues = StrToInts(y);
			var minLength = System.Math.Min(xValues.Count, yValues.Count);

			for (int i = 0; i < minLength; ++i)
			{
				if (xValues[i] > yValues[i])
					return 1;
				if (xValues[i] < yValues[i])
					return -1;

				// When all shared segments match, the longer string sorts later, so "1.2" comes
				// before "1.2.0".
				if (i == (minLength - 1))
				{
					if (xValues.Count > minLength)
						return 1;
					if (yValues.Count > minLength)
						return -1;
				}
			}
			return 0;
		}

		private static List<int> StrToInts(string x)
		{
			return x.Split('.').Select(o =>
			{
				int res;
				return int.TryParse(o, out res) ? res : -1;
			}).ToList();
		}
	}
}
