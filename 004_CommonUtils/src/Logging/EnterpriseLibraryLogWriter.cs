/*
 * Adapts the program's ILogWriter interface to an Enterprise Library LogWriter. Every public
 * method funnels through WriteMessage, which builds one LogEntry tagged with this writer's fixed
 * Category and the severity mapped from Level. The exception overloads expand one exception into
 * several entries: its message, its stack trace, then its loader exceptions and inner exceptions
 * through recursive calls. The LogWriter passed in is shared, since the factory hands the same
 * instance to every writer it creates.
 */
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

namespace Common.Utils.Logging
{
    public class EnterpriseLibraryLogWriter : ILogWriter
    {
        /// <summary>
        /// Shared with every other writer made by the factory; it is null when the factory's static
        /// constructor ran in design mode.
        /// </summary>
        private readonly LogWriter _msLogWriter;

        /// <summary>
        /// Internal, so code outside this assembly gets instances from
        /// EnterpriseLibraryLogWriterFactory, which supplies the shared LogWriter.
        /// </summary>
        internal EnterpriseLibraryLogWriter(LogWriter writer, string category)
        {
            _msLogWriter = writer;
            Category = category;
        }

        public string Category
        {
            get; private set;
        }

        public void Message(Level level, string msg)
        {
            WriteMessage(level, msg);
        }

        public void Message(Level level, string msg, Exception ex)
        {
            WriteMessage(level, string.Format("{0}: {1}", msg, ex.Message));
            // Stack traces are written at Information unless the caller asked for Verbose, so for
            // Critical, Error and Warning the trace carries a lower severity than the message
            // line.
            WriteMessage(level == Level.Verbose ? Level.Verbose : Level.Information, string.Format("Stack trace: {0}", ex.StackTrace));

            // Write loader exception (in case it's a FileNotFoundException).
            if (ex is ReflectionTypeLoadException typeLoadEx && typeLoadEx.LoaderExceptions != null)
            {
                int i = 1;
                // Each non-null loader exception goes through this same overload, so its stack
                // trace and inner chain are written too; the counter also advances for null slots,
                // so each number is the array index plus one.
                foreach (Exception lex in typeLoadEx.LoaderExceptions)
                {
                    if (lex != null)
                        Message(level, "LOADER EXCEPTION ({0})".FormatEx(i), lex);
                    i++;
                }
            }

            // Write inner exception recursively.
            Exception? innerEx = ex.InnerException;
            if (innerEx != null)
            {
                int i = 1;
                // Runs once for each exception below ex in the InnerException chain, numbering the
                // entries from 1; innerEx only walks the chain to set how many iterations happen.
                while (innerEx != null)
                {
                    Message(level, "INNER EXCEPTION ({0})".FormatEx(i), ex.InnerException!);
                    innerEx = innerEx.InnerException;
                    i++;
                }
            }
        }

        public void Message(Level level, string msg, IDictionary<string, object>? properties)
        {
            WriteMessage(level, msg, properties);
        }

        public void Critical(string msg)
        {
            Message(Level.Critical, msg);
        }

        public void Error(string msg)
        {
            Message(Level.Error, msg);
        }

        public void Error(Exception ex)
        {
            // The exception's type name, e.g. "IOException", becomes the message text.
            Message(Level.Error, ex.GetType().Name, ex);
        }

        public void Error(string msg, Exception ex)
        {
            Message(Level.Error, msg, ex);
        }

        public void Warning(string msg)
        {
            Message(Level.Warning, msg);
        }

        public void Warning(Exception ex)
        {
            Message(Level.Warning, ex.GetType().Name, ex);
        }

        public void Warning(string msg, Exception ex)
        {
            Message(Level.Warning, msg, ex);
        }

        public void Information(string msg)
        {
            Message(Level.Information, msg);
        }

        public void Verbose(string msg)
        {
            Message(Level.Verbose, msg);
        }

        public void Verbose(Exception ex)
        {
            Message(Level.Verbose, ex.GetType().Name, ex);
        }

        public void Verbose(string msg, Exception ex)
        {
            Message(Level.Verbose, msg, ex);
        }

        /// <summary>
        /// Priority and EventId are fixed at 0 for every entry, and properties, when given, become
        /// the entry's ExtendedProperties unchanged.
        /// </summary>
        private void WriteMessage(Level level, string msg, IDictionary<string, object>? properties = null)
        {
            // Message details.
            LogEntry entry = new LogEntry();
            entry.Message = msg;
            entry.Categories.Add(Category);
            entry.Priority = 0;
            entry.EventId = 0;
            entry.Severity = ConvertLevelToTraceEventType(level);
            entry.ExtendedProperties = properties;
            
            _msLogWriter.Write(entry);
            // Called after each write to empty the shared writer's context items, so items added
            // for one entry don't attach to the next.
            _msLogWriter.FlushContextItems();
        }

        /// <summary>
        /// Maps each Level one-to-one to the TraceEventType of the same name; any other value, such
        /// as an undefined cast integer, throws ArgumentException, and so does the logging call
        /// that used it.
        /// </summary>
        private TraceEventType ConvertLevelToTraceEventType(Level level)
        {
            switch (level)
            {
                case Level.Critical:
                    return TraceEventType.Critical;

                case Level.Error:
                    return TraceEventType.Error;

                case Level.Warning:
                    return TraceEventType.Warning;

                case Level.Information:
                    return TraceEventType.Information;

                case Level.Verbose:
                    return TraceEventType.Verbose;

                default:
                    throw new ArgumentException("Unknown level");
            }
        }
    }
}
