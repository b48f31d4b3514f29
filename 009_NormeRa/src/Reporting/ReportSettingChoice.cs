/*
 * Restricts a typed report setting to a fixed list of options and stores only the chosen option's
 * DatabaseValue. DefaultOption is not stored. It is found on each read by matching DefaultValueT
 * against the options' values.
 */
using System.Collections.Generic;
using System.Linq;

namespace NormeRa.Reporting
{
    public class ReportSettingChoice<T> : ReportSetting<T>
    {
        private List<ReportSettingRadioOption<T>> _options;

        public ReportSettingChoice(string name, string databaseKey, IEnumerable<ReportSettingRadioOption<T>> options, ReportSettingRadioOption<T> defaultOption) :
            base(name, databaseKey, SettingDisplayType.Choice, defaultOption.DatabaseValue)
        {
            Options = options.ToList();
            // Must follow the Options assignment. While _options is still null, the Options setter
            // buffers a null option and resets DefaultValueT to default(T), and this line restores
            // the chosen value.
            DefaultOption = defaultOption;
        }

        public List<ReportSettingRadioOption<T>> Options
        {
            get { return _options; }
            set
            {
                // The current option is read before the list changes and applied again afterwards,
                // so DefaultValueT keeps the same value across the swap.
                var optionBuffer = DefaultOption;
                _options = value;
                OnPropertyChanged("Options");
                OnPropertyChanged("DefaultOption");
                OnPropertyChanged("DefaultValueT");
                DefaultOption = optionBuffer;
            }
        }
        public ReportSettingRadioOption<T> DefaultOption
        {
            get
            {
                // Returns null when no option's DatabaseValue equals DefaultValueT, even though
                // the setting still holds that value.
                return Options == null ? null : Options.FirstOrDefault(o => o.DatabaseValue.Equals(DefaultValueT));
            }
            set
            {
                DefaultValueT = value == null ? default(T) : value.DatabaseValue;
                OnPropertyChanged("DefaultOption");
            }
        }
    }

    public class ReportSettingRadioOption<T>
    {
        public T DatabaseValue { get; set; }
        public string Display { get; set; }
    }
}
