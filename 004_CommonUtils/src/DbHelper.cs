/*
 * Runs SQL text against an ADO.NET connection as one command, as a scalar query, as a lazily read
 * result set, or split into separate commands by ScriptToSqlCommands. The static
 * LastExecutedCommand is shared by all callers and holds the last text sent by the two script
 * runners, which shows which statement was running when ExecuteNonQuery throws. The static
 * PrintInfoToDebug flag decides whether commands are echoed to debug output. Every method but
 * ExecuteScalar sets a SqlCommand's timeout to zero, meaning no time limit.
 */
using ZALRIRO.Common.Utils;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace Common.Utils
{
    public static class DbHelper
    {
        public static bool PrintInfoToDebug = true;
        public static string LastExecutedCommand = "";

        public static void RunScriptAsWhole(DbConnection connection, string script, ILogWriter logWriter = null)
        {
            if (logWriter != null)
            {
                logWriter.Information("Executing SQL command:");
                // Only the first 100 characters of the script are logged, and the ellipsis is
                // appended even when the script is shorter.
                logWriter.Information("    " + (script.Length > 100 ? script.Substring(0, 100) : script) + " ...");
            }

            using (DbCommand cmd = connection.CreateCommand())
            {
                if (cmd is SqlCommand)
                    cmd.CommandTimeout = 0;

                cmd.CommandText = script;
                // It is recorded before execution, so it still holds this script if
                // ExecuteNonQuery throws.
                LastExecutedCommand = script;
                cmd.ExecuteNonQuery();
            }
        }

        public static object ExecuteScalar(DbConnection connection, string commandText, ILogWriter logWriter = null)
        {
            using (DbCommand cmd = connection.CreateCommand())
            {
                if (logWriter != null)
                {
                    logWriter.Information("Executing SQL command:");
                    logWriter.Information("    " + commandText);
                }

                if (PrintInfoToDebug)
                    System.Diagnostics.Debug.WriteLine(commandText);

                cmd.CommandText = commandText;

                return cmd.ExecuteScalar();
            }
        }

        public static void RunScriptAsSeparateCommands(DbConnection connection, string script, ILogWriter logWriter = null, bool separateWithGo = false)
        {
            IEnumerable<string> commands = ScriptToSqlCommands(script, separateWithGo);
            // One command object is reused for every statement; only its text changes between
            // executions.
            using (DbCommand cmd = connection.CreateCommand())
            {
                if (cmd is SqlCommand)
                    cmd.CommandTimeout = 0;

                foreach (string command in commands)
                {
                    if (logWriter != null)
                    {
                        logWriter.Information("Executing SQL command:");
                        logWriter.Information("    " + command);
                    }

                    if (PrintInfoToDebug)
                        System.Diagnostics.Debug.WriteLine(command);

                    // Statements run in script order, and an exception from one stops the loop, so
                    // later statements never run.
                    cmd.CommandText = command.Trim();
                    LastExecutedCommand = cmd.CommandText;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// As an iterator this runs nothing until enumerated, so the connection must stay open
        /// throughout enumeration; the command and reader are disposed when enumeration ends or the
        /// enumerator is disposed early.
        /// </summary>
        public static IEnumerable<T> ExecuteReader<T>(DbConnection connection, string commandText, Func<DbDataReader, T> selector, SqlTransaction transaction = null)
        {
            using (var command = connection.CreateCommand())
            {
                if (transaction != null)
                    command.Transaction = transaction;

                command.CommandText = commandText;

                if (command is SqlCommand)
                    command.CommandTimeout = 0;

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        yield return selector(reader);
                }
            }
        }

        public static IEnumerable<string> ScriptToSqlCommands(string script, bool separateWithGo = false)
        {
            string separator = ";";
            if (separateWithGo)
                separator = "GO";

            // Drops only whole lines that begin with "--"; indented comment lines and comments
            // trailing code remain.
            var scriptWithoutComments = string.Join("\n", script.Split('\n').Where(o => !o.StartsWith("--")));
            // The split is case-sensitive. "GO" splits only when it stands alone on a line; a ";"
            // inside a string literal or identifier, such as 'a;b', splits the command as well.
            var commands = separateWithGo
                ? Regex.Split(scriptWithoutComments, @"^\s*GO\s*$", RegexOptions.Multiline)
                : scriptWithoutComments.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
            // Example: "a;\n;b" split on ";" gives "a", "\n" and "b"; the whitespace-only piece is
            // dropped here and the rest are trimmed, yielding a and b.
            var commandsNotEmpty = commands.Where(o => !string.IsNullOrWhiteSpace(o));
            var cleanedCommands = commandsNotEmpty.Select(o => o.Trim()).ToList();
            return cleanedCommands;
        }
    }
}
