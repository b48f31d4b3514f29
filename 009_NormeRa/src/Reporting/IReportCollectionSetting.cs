using System.Collections;
using System.Collections.Generic;

namespace NormeRa.Reporting
{
    /// <summary>
    /// Report setting for holding collections of data
    /// </summary>
    public interface IReportCollectionSetting
    {
        /// <summary>
        /// Gets the possible values which can be added to the report. This allows the
        /// user to select which values he wants included in the report.
        /// </summary>
        IEnumerable<object> PossibleValues { get; }

        /// <summary>
        /// Gets the actual values which are to be included in the report. The values are empty if
        /// the values have not been explicited set
        /// </summary>
        IEnumerable<object> ActualValues { get; }

        /// <summary>
        /// Adds selected values to the selected Values list.
        /// </summary>
        /// <param name="values">The list of selected values to add.</param>
        void AddValues(IEnumerable values);

        /// <summary>
        /// Removes the selected values from the the selected Values list.
        /// </summary>
        /// <param name="values">The list of selected values to remove.</param>
        void DeleteValues(IEnumerable values);
    }
}
