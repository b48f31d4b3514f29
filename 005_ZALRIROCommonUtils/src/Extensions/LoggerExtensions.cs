/*
 * Extension methods that give ILogger short wrappers named after log levels over the standard
 * LogCritical, LogError, LogWarning and LogInformation calls. The overloads that take only an
 * exception pass the exception's type name as the message.
 */
using Microsoft.Extensions.Logging;
using System;

namespace ZALRIRO.Common.Utils.Extensions
{
    public static class LoggerExtensions
    {
        public static void Critical(this ILogger logger, string msg)
        {
            // The msg string is passed as the message template, so any braces in it are read as
            // placeholders that have no arguments.
            logger.LogCritical(msg);
        }

        public static void Error(this ILogger logger, string msg)
        {
            logger.LogError(msg);
        }

        public static void Error(this ILogger logger, Exception ex)
        {
            logger.LogError(ex, ex.GetType().Name);
        }

        /// <summary>
        /// The exception goes first in the underlying call, matching the LogError signature.
        /// </summary>
        public static void Error(this ILogger logger, string msg, Exception ex)
        {
            logger.LogError(ex, msg);
        }

        public static void Warning(this ILogger logger, string msg)
        {
            logger.LogWarning(msg);
        }

        public static void Warning(this ILogger logger, Exception ex)
        {
            logger.LogWarning(ex, ex.GetType().Name);
        }

        public static void Warning(this ILogger logger, string msg, Exception ex)
        {
            logger.LogWarning(ex, msg);
        }

        public static void Information(this ILogger logger, string msg)
        {
            logger.LogInformation(msg);
        }

        /// <summary>
        /// Verbose maps to Information level, so these entries share a level with Information calls
        /// and cannot be filtered apart by level.
        /// </summary>
        public static void Verbose(this ILogger logger, string msg)
        {
            logger.LogInformation(msg);
        }

        public static void Verbose(this ILogger logger, Exception ex)
        {
            logger.LogInformation(ex, ex.GetType().Name);
        }

        public static void Verbose(this ILogger logger, string msg, Exception ex)
        {
            logger.LogInformation(ex, msg);
        }
    }
}
