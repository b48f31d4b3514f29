// Stand-in for System.Data.SqlServerCe (SQL Server Compact 4.0 ADO.NET classes). The database engine itself
// cannot run here: a connection or engine that would touch a database file refuses with NotSupportedException.
using System;
using System.Data;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
	internal static class SqlCeEngineMissing
	{
		internal static NotSupportedException Error()
		{
			return new NotSupportedException("SQL Server Compact 4.0 is not available here (stand-in assembly).");
		}
	}

	public class SqlCeConnection : DbConnection
	{
		public SqlCeConnection() { }

		public SqlCeConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public override string ConnectionString { get; set; }
		public override string Database { get { return string.Empty; } }
		public override string DataSource { get { return string.Empty; } }
		public override string ServerVersion { get { return "4.0"; } }
		public override ConnectionState State { get { return ConnectionState.Closed; } }

		/// <summary>
		/// Open always throws in this stub and State stays Closed, unlike SQL Server Compact, which
		/// opens the database file.
		/// </summary>
		public override void Open() { throw SqlCeEngineMissing.Error(); }
		public override void Close() { }
		public override void ChangeDatabase(string databaseName) { throw SqlCeEngineMissing.Error(); }
		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { throw SqlCeEngineMissing.Error(); }
		protected override DbCommand CreateDbCommand() { throw SqlCeEngineMissing.Error(); }
	}

	public sealed class SqlCeDataAdapter : DbDataAdapter
	{
	}

	public sealed class SqlCeCommandBuilder : DbCommandBuilder
	{
		public SqlCeCommandBuilder(SqlCeDataAdapter adapter)
		{
			DataAdapter = adapter;
		}

		protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause) { }
		protected override string GetParameterName(int parameterOrdinal) { return "@p" + parameterOrdinal; }
		protected override string GetParameterName(string parameterName) { return "@" + parameterName; }
		protected override string GetParameterPlaceholder(int parameterOrdinal) { return "@p" + parameterOrdinal; }
		protected override void SetRowUpdatingHandler(DbDataAdapter adapter) { }
	}

	public class SqlCeEngine
	{
		public SqlCeEngine(string connectionString)
		{
		}

		public void Upgrade() { throw SqlCeEngineMissing.Error(); }
	}

	[Serializable]
	public class SqlCeInvalidDatabaseFormatException : DbException
	{
		public SqlCeInvalidDatabaseFormatException(string message) : base(message) { }
	}
}
