/*
 * Sets the WPF Mouse.OverrideCursor for the lifetime of a using block. Nested instances share one
 * static stack of cursors. Construction pushes a cursor and applies it, and Dispose removes it and
 * restores the cursor now on top, or clears the override when the stack is empty. Cursor changes
 * run on the application's dispatcher thread, either directly or queued. Without a current
 * Application, nothing happens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Common.UI
{
    public class OverrideCursor : IDisposable
    {
        /// <summary>
        /// Static, so every instance in the process shares it. The last entry is the cursor that
        /// should be showing.
        /// </summary>
        private static readonly List<Cursor> _list = new List<Cursor>();

        private Cursor _cursor;

        /// <summary>
        /// Shows the wait cursor.
        /// </summary>
        public OverrideCursor()
            : this(Cursors.Wait)
        {
        }

        public OverrideCursor(Cursor changeToCursor)
        {
            if (Application.Current == null)
            {
                return;
            }

            var dispatcher = Application.Current.Dispatcher;
            _cursor = changeToCursor;
            _list.Add(changeToCursor);

            if (dispatcher.CheckAccess())
            {
                ChangeCursor(changeToCursor);
                return;
            }

            // Called off the UI thread, so the change is queued asynchronously and may apply after
            // the constructor returns.
            dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                ChangeCursor(changeToCursor);
            }));
        }

        public void Dispose()
        {
            if (Application.Current == null)
            {
                return;
            }

            var dispatcher = Application.Current.Dispatcher;

            if (_list.Count > 0)
            {
                // Removes the last occurrence of this instance's cursor. For Wait then Hand,
                // disposing the Hand instance leaves Wait on top.
                _list.RemoveAt(_list.LastIndexOf(_cursor));
            }

            // A null cursor clears the override, so the normal cursor returns.
            var cursor = _list.Count > 0 ? _list.Last() : null;

            if (dispatcher.CheckAccess())
            {
                ChangeCursor(cursor);
                return;
            }

            dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                ChangeCursor(cursor);
            }));
        }

        private static void ChangeCursor(Cursor changeToCursor)
        {
            try
            {
                // Skips the assignment when the cursor is unchanged. Any exception from setting it
                // is swallowed, so a failed change does not break the caller.
                if (Mouse.OverrideCursor != changeToCursor)
                {
                    Mouse.OverrideCursor = changeToCursor;
                }
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch
            {
                //ignored
            }
        }
    }
}
