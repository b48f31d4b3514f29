/*
 * Creates log writers either by category name or from caller details that the compiler fills in.
 */
using System.Runtime.CompilerServices;

namespace ZALRIRO.Common.Utils
{
    public interface ILogWriterFactory
    {
        ILogWriter CreateWriter(string category);
        ILogWriter CreateWriter([CallerMemberName] string callerMemberName = null, [CallerFilePath] string callerFilePath = null, [CallerLineNumber] int callerLineNumber = 0);
    }
}
