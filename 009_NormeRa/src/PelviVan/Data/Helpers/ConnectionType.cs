namespace NormeRa.PelviVan.Data.Helpers
{
    /// <summary>
    /// Defines which type of connection the data context is currently using
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// Unknown connection
        /// </summary>
        Undefined,

        /// <summary>
        /// A database connection from the SQL server
        /// </summary>
        MsSql,

        /// <summary>
        /// A database connection from an Internet connection
        /// </summary>
        MySql,

        /// <summary>
        /// A database connection to a file database (SQL Server CE)
        /// </summary>
        CE
    }
}
