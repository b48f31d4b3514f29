/*
 * Models a multi-value report setting made of a lazily loaded list of possible key/label pairs and
 * a list of picked pairs. Load reads the stored keys into DefaultValueT from the report manager,
 * at user or global level according to IsUserSpecific. It then builds ActualValues by pairing each
 * key with its label from PossibleValues. The explicit interface members let a view add or remove
 * picked pairs and mark the setting changed. Save writes only the keys back, then lets the base
 * class clear IsChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace NormeRa.Reporting
{

    /// <summary>
    /// Report setting, where you can define collection of possible values and collection of real values.
    /// </summary> 
    /// <typeparam name="TDatabase">Type of the setting value that will be saved in the database</typeparam>
    public class ReportCollectionSetting<TDatabase> : ReportSettingBase, IReportCollectionSetting
    {
        /// <summary>
        /// Cache behind PossibleValues. Null means it has not been loaded yet or the loader was
        /// replaced.
        /// </summary>
        private ObservableCollection<KeyValuePair<TDatabase, string>> _possibleValues;
        private Func<Dictionary<TDatabase, string>> _loadPossibleValues;
        private ObservableCollection<KeyValuePair<TDatabase, string>> _actualValues;

        /// <summary>
        /// IsUserSpecific keeps its base default here. DefaultValue stays null until Load runs, so
        /// enumerating DefaultValueT before then fails.
        /// </summary>
        public ReportCollectionSetting(string name, string databaseKey, SettingDisplayType settingDisplayType, Func<Dictionary<TDatabase,string>> loadPossibleValues)
        {
            Name = name;
            DatabaseKey = databaseKey;
            ValueType = settingDisplayType;
            LoadPossibleValues = loadPossibleValues;
        }
        
        /// <summary>
        /// The cast holds as long as DefaultValue is only assigned through this setter, which
        /// accepts only Collection&lt;TDatabase&gt;.
        /// </summary>
        public Collection<TDatabase> DefaultValueT
        {
            get 
            {
                return (Collection<TDatabase>)DefaultValue; 
            }
            set
            {
                DefaultValue = value;
            }
        }
        public Func<Dictionary<TDatabase, string>> LoadPossibleValues
        {
            get { return _loadPossibleValues; }
            set
            {
                _loadPossibleValues = value;
                // Dropping the cache makes the next read of PossibleValues call the new loader.
                // Labels already in ActualValues are not refreshed.
                _possibleValues = null;
                OnPropertyChanged("PossibleValues");
            }
        }

        /// <summary>
        /// Loads the picked values using the manager passed to the method
        /// </summary>
        /// <param name="reportSettingManager"></param>
        public override void Load(IReportManager reportSettingManager)
        {
            if (IsUserSpecific)
            {
                DefaultValueT = reportSettingManager.GetCollectionSetting<TDatabase>(DatabaseKey);
            }
            else
            {
                DefaultValueT = reportSettingManager.GetGlobalCollectionSetting<TDatabase>(DatabaseKey);
            }

            // A new collection replaces the old one, so bound views are notified through the
            // ActualValues property change rather than through item events.
            ActualValues = new ObservableCollection<KeyValuePair<TDatabase, string>>();
            // Example: stored keys {1, 5} with possible values {1:"A", 2:"B"} give ActualValues
            // (1,"A") and (5,"5"). A key that is no longer offered is kept and labelled with its
            // ToString.
            foreach (TDatabase value in DefaultValueT)
            {
                if (PossibleValues.Any(o => o.Key.Equals(value)))
                    ActualValues.Add(new KeyValuePair<TDatabase, string>(value, PossibleValues.First(o => o.Key.Equals(value)).Value));
                else
                    ActualValues.Add(new KeyValuePair<TDatabase, string>(value, value.ToString()));
            }

            // Runs last because setting DefaultValueT above marks the setting changed, and the
            // base Load resets IsChanged to false.
            base.Load(reportSettingManager);
        }

        /// <summary>
        /// Saves the picked values using the manager passed to the method
        /// </summary>
        /// <param name="reportSettingManager"></param>
        public override void Save(IReportManager reportSettingManager)
        {
            // Only the keys are persisted. Labels are rebuilt from PossibleValues on the next
            // Load.
            if (IsUserSpecific)
                reportSettingManager.SetCollectionSetting(DatabaseKey, ActualValues.Select(o => o.Key));
            else
                reportSettingManager.SetGlobalCollectionSetting(DatabaseKey, ActualValues.Select(o => o.Key));

            base.Save(reportSettingManager);
        }

        public ObservableCollection<KeyValuePair<TDatabase, string>> ActualValues
        {
            get { return _actualValues; }
            private set
            {
                _actualValues = value;
                OnPropertyChanged("ActualValues");
            }
        }

        public ObservableCollection<KeyValuePair<TDatabase, string>> PossibleValues
        {
            get
            {
                // The loader runs at most once per cache fill, and its dictionary is copied into a
                // new observable collection.
                if (_possibleValues == null)
                {
                    // Without a loader the list is empty, so Load labels every stored key with its
                    // ToString.
                    if(LoadPossibleValues == null)
                    {
                        _possibleValues = new ObservableCollection<KeyValuePair<TDatabase, string>>();
                    }
                    else
                        _possibleValues = new ObservableCollection<KeyValuePair<TDatabase, string>>(LoadPossibleValues());
                }
                return _possibleValues;
            }
        }
        private void NotifyActualValuesCollectionChanged()
        {
        }

        /// <summary>
        /// Views receive boxed KeyValuePair&lt;TDatabase, string&gt; items. AddValues and
        /// DeleteValues cast back to that type and throw InvalidCastException for anything else.
        /// </summary>
        IEnumerable<object> IReportCollectionSetting.PossibleValues
        {
            get { return PossibleValues.Select(o => (object)o); }
        }

        IEnumerable<object> IReportCollectionSetting.ActualValues
        {
            get { return ActualValues.Select(o => (object)o); }
        }

        void IReportCollectionSetting.AddValues(IEnumerable values)
        {
            foreach (KeyValuePair<TDatabase, string> value in values.Cast<KeyValuePair<TDatabase, string>>())
            {
                // Keys already picked are skipped. Example: with (1,"A") picked, adding (1,"A")
                // and (2,"B") appends only key 2.
                if (!ActualValues.Any(o => o.Key.Equals(value.Key)))
                    ActualValues.Add(new KeyValuePair<TDatabase, string>(value.Key, value.Value));
            }
            // IsChanged is set even when every value was a duplicate and nothing was added.
            IsChanged = true;
            NotifyActualValuesCollectionChanged();
        }

        void IReportCollectionSetting.DeleteValues(IEnumerable values)
        {
            foreach (KeyValuePair<TDatabase, string> value in values.Cast<KeyValuePair<TDatabase, string>>().ToList()) // to avoid Collection has been modified exception
            {
                if (ActualValues.Any(o => o.Key.Equals(value.Key)))
                {
                    // Single throws if the key appears more than once in ActualValues, which Load
                    // allows when the stored keys repeat.
                    var thatValue = ActualValues.Single(o => o.Key.Equals(value.Key));
                    ActualValues.Remove(thatValue);
                }
            }
            IsChanged = true;
            NotifyActualValuesCollectionChanged();
        }
    }
}
