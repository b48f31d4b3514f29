/*
 * Small general helpers: a retry loop for delegates, plus extension methods for membership tests,
 * type conversion, type ancestry, regex parsing and emptying an observable concurrent dictionary.
 */
using Common.Utils.Misc;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Common.Utils.Misc
{
    public static class CodeHelper
    {
        /// <summary>
        /// Makes up to maxRetries + 1 attempts (11 with the defaults), sleeping retryDelay
        /// milliseconds after each failed one, and throws the last exception if none succeeded. The
        /// delegate is called through DynamicInvoke with no arguments, so it must take no
        /// parameters, and an exception raised inside it arrives wrapped in
        /// TargetInvocationException.
        /// </summary>
        public static void RepeatOnFailure(Delegate action, int maxRetries = 10, int retryDelay = 100 /* in milliseconds */)
        {
            Exception? lastException = null;
            bool failed = false;
            for (int retries = maxRetries; retries >= 0; retries--)
            {
                failed = false;
                try
                {
                    action.DynamicInvoke();
                }
                catch (Exception ex)
                {
                    lastException = ex;
                    failed = true;
                }

                if (failed)
                    System.Threading.Thread.Sleep(retryDelay);

                if (!failed)
                    break;
            }

            if (failed)
                throw lastException!;
        }

        public static bool In<TValue>(this TValue value, params TValue[] collection)
        {
            // Uses Enumerable.Contains with the default equality comparer, e.g. 3.In(1, 2, 3) is
            // true.
            return collection.Contains(value);
        }

        public static TResult ChangeType<TResult>(this object value)
        {
            // Relies on Convert.ChangeType, so value must be IConvertible or already of the target
            // type; e.g. "42".ChangeType<int>() yields 42, and text that can't be converted
            // throws.
            return (TResult)Convert.ChangeType(value, typeof(TResult));
        }

        public static bool IsSameOrDerivedFrom(this Type potentialDescendant, Type potentialBase)
        {
            // IsSubclassOf is false when both types are equal and for interfaces a type
            // implements, so equality is checked separately and an implemented interface still
            // gives false.
            return potentialDescendant.IsSubclassOf(potentialBase) || potentialDescendant == potentialBase;
        }

        /// <summary>
        /// Returns null for null, empty or whitespace text and for a pattern the Regex constructor
        /// rejects with ArgumentException; no options or timeout are set on the result.
        /// </summary>
        public static Regex? GetRegexOrNull(this string regex)
        {
            if (string.IsNullOrWhiteSpace(regex))
                return null;

            Regex? theRegex;
            if (!string.IsNullOrWhiteSpace(regex))
            {
                try
                {
                    theRegex = new Regex(regex);
                }
                catch (ArgumentException)
                {
                    theRegex = null;
                }
            }
            else
            {
                theRegex = null;
            }

            return theRegex;
        }

        /// <summary>
        /// Empties the dictionary one entry at a time by calling Remove on the first remaining key
        /// until none are left, so each removal goes through the dictionary's own Remove.
        /// </summary>
        public static void Clear<TKey, TValue>(this ObservableConcurrentDictionary<TKey, TValue> dictionary) where TKey : notnull
        {
            while (dictionary.Any())
            {
                dictionary.Remove(dictionary.Keys.First());
            }
        }
    }
}
