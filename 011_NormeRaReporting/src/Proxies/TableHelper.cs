namespace NormeRa.Reporting.Proxies
{
    /// <summary>
    /// Generic report table row. The constructor sets Column01 to Column09 to empty strings, but
    /// Column10 and Column11 start as null.
    /// </summary>
    public class TableHelper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TableHelper" /> class.
        /// </summary>
        public TableHelper()
        {
            Column01 = string.Empty;
            Column02 = string.Empty;
            Column03 = string.Empty;
            Column04 = string.Empty;
            Column05 = string.Empty;
            Column06 = string.Empty;
            Column07 = string.Empty;
            Column08 = string.Empty;
            Column09 = string.Empty;
        }

        /// <summary>
        /// Col01.
        /// </summary>
        public string Column01 { get; set; }

        /// <summary>
        /// Col02
        /// </summary>
        public string Column02 { get; set; }

        /// <summary>
        /// Col03
        /// </summary>
        public string Column03 { get; set; }

        /// <summary>
        /// Col04
        /// </summary>
        public string Column04 { get; set; }

        /// <summary>
        /// Col05
        /// </summary>
        public string Column05 { get; set; }

        /// <summary>
        /// Col06
        /// </summary>
        public string Column06 { get; set; }

        /// <summary>
        /// Col07
        /// </summary>
        public string Column07 { get; set; }

        /// <summary>
        /// Col08
        /// </summary>
        public string Column08 { get; set; }

        /// <summary>
        /// Col09
        /// </summary>
        public string Column09 { get; set; }

        /// <summary>
        /// Col10
        /// </summary>
        public string Column10 { get; set; }

        /// <summary>
        /// Col11
        /// </summary>
        public string Column11 { get; set; }
    }
}
