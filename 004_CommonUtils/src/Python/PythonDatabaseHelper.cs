/*
 * Runs text queries on a database connection it owns and returns each result row as a
 * PythonDatabaseRow. The connection is opened on first use and disposed together with the helper.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Common.Utils.Python
{
    public class PythonDatabaseHelper : IDisposable
    {
        private DbConnection _dbConnection;

        public PythonDatabaseHelper(DbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        public IEnumerable<PythonDatabaseRow> Query(string query)
        {
            OpenConnectionIfNeeded();
            // ToList materializes all rows before Query returns.
            var result = DbHelper.ExecuteReader(_dbConnection, query, _readerFunc).ToList();
            return result;
        }

        private void OpenConnectionIfNeeded()
        {
            if (_dbConnection.State != System.Data.ConnectionState.Open)
                _dbConnection.Open();
        }

        private readonly Func<DbDataReader, PythonDatabaseRow> _readerFunc = ddr => new PythonDatabaseRow(ddr);

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_dbConnection != null)
                    _dbConnection.Dispose();
                // After disposal the field is null, so the helper cannot be queried again.
                _dbConnection = null;
            }
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }
    }
}
