/*
 * Creates one Enterprise Library LogWriter per process in the static constructor and wraps it in a
 * new EnterpriseLibraryLogWriter on each CreateWriter call, with either an explicit category or
 * one built from the caller's file, line and member. In a WPF designer the LogWriter is never
 * created, so writers are built around a null reference.
 */
using ZALRIRO.Common.Utils;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Common.Utils.Logging
{
    public class EnterpriseLibraryLogWriterFactory : ILogWriterFactory
    {
        // Log writer.
        private static readonly LogWriter s_logWriter;

        static EnterpriseLibraryLogWriterFactory()
        {
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                return;
            
            // Create the log writer.
            LogWriterFactory factory = new LogWriterFactory();
            s_logWriter = factory.Create();
        }

        public ILogWriter CreateWriter(string category)
        {
            EnterpriseLibraryLogWriter thisLogWriter = new EnterpriseLibraryLogWriter(s_logWriter, category);
            return thisLogWriter;
        }

        public ILogWriter CreateWriter([CallerMemberName] string? callerMemberName = null,
                                          [CallerFilePath] string? callerFilePath = null,
                                          [CallerLineNumber] int callerLineNumber = 0)
        {
            callerFilePath = Path.GetFileName(callerFilePath);
            string category = string.Format("{0} Line: {1} ({2})", callerFilePath, callerLineNumber, callerMemberName);
            EnterpriseLibraryLogWriter thisLogWriter = new EnterpriseLibraryLogWriter(s_logWriter, category);

            return thisLogWriter;
        }
    }
}
