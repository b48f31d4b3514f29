using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using Common.Utils;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;

namespace NormeRa.PelviVan.Data.Helpers
{
	/// <summary>
	/// Database extensions helper
	/// </summary>
	internal static class DbExt
	{
		/// <summary>
		/// Adds the parameter.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <param name="name">The name.</param>
		/// <param name="value">The value.</param>
		internal static void AddParameter(this DbCommand command, String name, Object value)
		{
			// Sets the value of an existing parameter with that name, otherwise creates one, so a
			// command can be reused with new values.
			try
			{
				command.Parameters[name].Value = value;
			}
			catch(IndexOutOfRangeException)
			{
				var param = command.CreateParameter();
				param.ParameterName = name;
				param.Value = value;
				command.Parameters.Add(param);
			}
		}

		/// <summary>
		/// Executes the scalar.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <param name="commandText">The command text.</param>
		/// <param name="logWriter">The log writer.</param>
		/// <returns></returns>
		/// <exception cref="System.InvalidCastException"></exception>
		internal static Object ExecuteScalar(this DbConnection connection, String commandText, ILogWriter logWriter = null)
		{
			return DbHelper.ExecuteScalar(connection, commandText, logWriter);
		}

		/// <summary>
		/// Executes the script as separate commands.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <param name="script">The script.</param>
		/// <param name="logWriter"></param>
		internal static void ExecuteScriptAsSeparateCommands(this DbConnection connection, String script, ILogWriter logWriter = null)
		{
			DbHelper.RunScriptAsSeparateCommands(connection, script, logWriter);
		}

		/// <summary>
		/// Drops the column if exists.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="columnName">Name of the column.</param>
		/// <param name="logWriter">The log writer.</param>
		internal static void SmartDropColumn(this DbConnection connection, String tableName, String columnName, ILogWriter logWriter = null)
		{
			// On SQL Server any default constraint on the column is dropped first, because DROP
			// COLUMN fails while one still exists.
			if(connection is SqlConnection)
			{
				// The names are inserted as N'...' literals with quotes doubled; e.g. O'Brien
				// becomes O''Brien.
				var defaultScript = @"declare @table_name nvarchar(256)
declare @col_name nvarchar(256)
declare @Command  nvarchar(1000)

set @table_name = N'{0}'
set @col_name = N'{1}'

select @Command = 'ALTER TABLE ' + QUOTENAME(@table_name) + ' drop constraint ' + QUOTENAME(d.name)
 from sys.tables t   
  join    sys.default_constraints d       
   on d.parent_object_id = t.object_id  
  join    sys.columns c      
   on c.object_id = t.object_id      
    and c.column_id = d.parent_column_id
 where t.name = @table_name
  and c.name = @col_name

--print @Command

execute (@Command)".FormatEx(EscapeLiteral(tableName), EscapeLiteral(columnName));
				// Run whole, because the declared variables only exist within one batch.
				ExecuteScriptAsWhole(connection, defaultScript, logWriter);
			}

			// Closing brackets are doubled inside [ ], e.g. a]b becomes [a]]b].
			var cmdText = @"ALTER TABLE [{0}] DROP COLUMN [{1}];".FormatEx(EscapeIdentifier(tableName), EscapeIdentifier(columnName));

			if(logWriter != null)
			{
				logWriter.Information(@"Executing SQL command:");
				logWriter.Information(@"    " + cmdText);
			}

			using(var command = connection.CreateCommand())
			{
				command.CommandText = cmdText;
				// Runs for every provider; the default-constraint step above runs only for
				// SqlConnection.
				command.ExecuteNonQuery();
			}
		}

		private static String EscapeLiteral(String value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		private static String EscapeIdentifier(String value)
		{
			return value == null ? null : value.Replace("]", "]]");
		}

		/// <summary>
		/// Executes the script as whole.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <param name="script">The script.</param>
		/// <param name="logWriter">The log writer.</param>
		internal static void ExecuteScriptAsWhole(this DbConnection connection, String script, ILogWriter logWriter = null)
		{
			DbHelper.RunScriptAsWhole(connection, script, logWriter);
		}

		/// <summary>
		/// Executes the reader.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="connection">The connection.</param>
		/// <param name="query">The query.</param>
		/// <param name="selector">The selector.</param>
		/// <returns></returns>
		internal static IEnumerable<T> ExecuteReader<T>(this DbConnection connection, String query, Func<DbDataReader, T> selector)
		{
			return DbHelper.ExecuteReader(connection, query, selector);
		}
	}
}
