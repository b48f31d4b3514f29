using System;

namespace NormeRa.Reporting.Proxies
{
    /// <summary>
    /// One-row data set holding a GUID, e.g. "OrderGuid" that a report passes on to its subreports.
    /// </summary>
    public class GuidWrapper
    {
        public GuidWrapper(Guid value)
        {
            Value = value;
        }

        public Guid Value { get; }
    }

    /// <summary>
    /// One-row data set holding a number, e.g. "TotalPrice".
    /// </summary>
    public class DoubleWrapper
    {
        public DoubleWrapper(double value)
        {
            Value = value;
        }

        public double Value { get; }
    }
}
