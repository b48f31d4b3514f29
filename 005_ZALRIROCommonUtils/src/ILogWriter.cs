/*
 * Logging contract with five severity levels, taking text, exceptions or both. One overload adds a
 * dictionary of named properties. The Level enum runs from Critical, the most severe, down to
 * Verbose.
 */
using System;
using System.Collections.Generic;

namespace ZALRIRO.Common.Utils
{
    public interface ILogWriter
    {
        void Message(Level level, string msg);
        void Message(Level level, string msg, IDictionary<string, object> properties);

        void Critical(string msg);

        void Error(string msg);
        void Error(Exception ex);
        void Error(string msg, Exception ex);

        void Warning(string msg);
        void Warning(Exception ex);
        void Warning(string msg, Exception ex);

        void Information(string msg);

        void Verbose(string msg);
        void Verbose(Exception ex);
        void Verbose(string msg, Exception ex);
    }

    public enum Level
    {
        Critical,
        Error,
        Warning,
        Information,
        Verbose
    }
}
