using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

using ZALRIRO.Common.Utils.Extensions;


namespace Common.UI
{
    /// <summary>
    /// BindingDecorator that allows subscribed UI items to persist it's state changes to the registered IUserSettings provider.
    /// </summary>
    public class UserSetting : BindingDecoratorBase
    {
        /// <summary>
        /// Sets the Common.Utils.IUserSettings used to persist the state of target UI items.
        /// </summary>
        public static void SetupUserSettings(Common.Utils.IUserSettings userSettings)
        {
            // Must be called before any bound value is read or written, because the persister
            // reads this static field on every access.
            _userSettings = userSettings;
        }

        public UserSetting()
        {
            Initialize();
        }

        private string _uid;
        [ConstructorArgument("uid")]
        public string Uid
        {
            get { return _uid; }
            set
            {
                _uid = value;
                // The indexer path routes the binding through UserSettingsPersister's this[uid],
                // using Uid as the settings key.
                Path = new PropertyPath("[{0}]".FormatEx(Uid));
            }
        }

        private static readonly UserSettingsConverter UserSettingsConverterInstance = new UserSettingsConverter();

        void Initialize()
        { 
            // All instances share one persister and one converter, so values are stored under one
            // fixed section and told apart only by Uid.
            Source = UserSettingsPersister.Instance;
            Mode = BindingMode.TwoWay;
            Converter = UserSettingsConverterInstance;
        }

        public override object ProvideValue(IServiceProvider provider)
        {
            if (TryGetTargetItems(provider, out var target, out var property))
            {
                if (String.IsNullOrEmpty(Uid))
                {
                    // An empty Uid falls back to the target's Uid property, so markup does not
                    // need to repeat it.
                    Uid = target.GetValue(Generic.UidProperty) as String;
                }
            }
            return base.ProvideValue(provider);
        }

        public System.Windows.Data.BindingBase GetBinding(DependencyObject targetObject)
        {
            if (String.IsNullOrEmpty(Uid))
            {
                Uid = targetObject.GetValue(Generic.UidProperty) as String;
            }
            return Binding;
        }

        static Common.Utils.IUserSettings _userSettings;
        class UserSettingsPersister
        {
            private UserSettingsPersister() { }
            internal static readonly UserSettingsPersister Instance = new UserSettingsPersister();

            public string this[string uid]
            {
                get => _userSettings.Get("Common.UI.UserSettingsPersister", uid);
                set => _userSettings.Set("Common.UI.UserSettingsPersister", uid, value);
            }
        }

        class UserSettingsConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // A missing setting bound to a bool target becomes false instead of null.
                if (value == null && targetType == typeof(bool))
                {
                    return false;
                }

                // Stored strings are read as the target's type, so "Auto" gives DataGridLength.Auto
                // for a DataGridLength target and "True" gives true for a bool one.
                if (value is string && targetType != typeof(string) && targetType != typeof(object))
                {
                    return TypeDescriptor.GetConverter(targetType).ConvertFromInvariantString((string)value);
                }

                return value;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The persister's setter accepts only strings, so a bool or length goes back as its
                // invariant text.
                return value == null ? null : TypeDescriptor.GetConverter(value).ConvertToInvariantString(value);
            }
        }
    }
}
