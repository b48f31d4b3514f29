/*
 * Wraps a value so tree data can be shown in a flat list. Display prefixes the text of the value,
 * or of the property named by DisplayMemberPath, with four spaces per Level. When the value raises
 * PropertyChanged through the weak event manager, ReceiveWeakEvent re-raises Display for changes
 * of the shown property. Setting Value or DisplayMemberPath detaches the old listener, clears the
 * cached lookup and attaches again.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Windows;

namespace Common.Utils
{
    public class FlatHierarchicalItem<T> : Observable, IWeakEventListener
    {
        private T _value;
        private int _level;
        private string _displayMemberPath;
        /// <summary>
        /// Holds the property found by name for DisplayMemberPath on the value's runtime type. It
        /// is null until first needed and is cleared whenever Value or DisplayMemberPath changes.
        /// </summary>
        private PropertyInfo _cache;

        public FlatHierarchicalItem(T value, int level, string displayMemberPath)
        {
            Value = value;
            Level = level;
            DisplayMemberPath = displayMemberPath;
        }

        public int Level
        {
            get { return _level; }
            private set
            {
                _level = value;
                OnPropertyChanged(nameof(Level));
            }
        }

        public T Value
        {
            get { return _value; }
            set
            {
                StopTracking();
                _cache = null;
                _value = value;
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(Display));
                StartTracking();
            }
        }

        private void StopTracking()
        {
            if (!(Value is INotifyPropertyChanged)) return;
            PropertyChangedEventManager.RemoveListener((INotifyPropertyChanged)Value, this, string.Empty);
        }

        private void StartTracking()
        {
            if (!(Value is INotifyPropertyChanged)) return;
            // Without a path, Display comes from ToString, so there is no single property to
            // track. The constructor sets Value before the path, so tracking starts only from the
            // DisplayMemberPath setter.
            if (string.IsNullOrWhiteSpace(DisplayMemberPath)) return;
            PropertyChangedEventManager.AddListener((INotifyPropertyChanged)Value, this, string.Empty);
        }

        public string Display
        {
            get
            {
                // For example, Level 2 and shown text "Item" give eight spaces followed by "Item".
                return new string(' ', Level * 4) + GetDisplayFromValue();
            }
        }

        private string GetDisplayFromValue()
        {
            if (Value == null) return String.Empty;
            if (string.IsNullOrWhiteSpace(DisplayMemberPath)) return Value.ToString();
            if (_cache == null)
            {
                try
                {
                    _cache = Value.GetType().GetProperty(DisplayMemberPath);
                }
                catch
                {
                    // The name lookup can throw, for example when several properties share the
                    // name. ToString is used instead and the cache stays null, so the lookup is
                    // retried on the next call.
                    return Value.ToString();
                }
                if (_cache == null) return Value.ToString();
            }
            return _cache.GetValue(Value)?.ToString() ?? String.Empty;
        }

        public string DisplayMemberPath
        {
            get { return _displayMemberPath; }
            set
            {
                StopTracking();
                _cache = null;
                _displayMemberPath = value;
                OnPropertyChanged(nameof(Display));
                OnPropertyChanged(nameof(DisplayMemberPath));
                StartTracking();
            }
        }

        public static implicit operator T(FlatHierarchicalItem<T> item)
        {
            return item.Value;
        }

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(PropertyChangedEventManager))
            {
                var args = e as PropertyChangedEventArgs;
                if (args.PropertyName == DisplayMemberPath)
                    OnPropertyChanged(nameof(Display));
                return true;
            }
            return false;
        }
    }
}
