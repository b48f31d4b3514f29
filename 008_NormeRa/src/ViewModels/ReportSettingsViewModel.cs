/*
 * Shows one report's settings in a settings view: title, icons, optional custom view controls
 * built by the settings object, a per-user transaction settings collection, and Add/Delete
 * commands for collection settings shown in a DataGrid. Both commands find that DataGrid either
 * from the command parameter itself or from a context-menu item opened on one of its rows, then
 * read the collection setting from the grid's Tag. Custom view controls are built again on every
 * property read, on the application dispatcher when there is one, and get the settings object as
 * their DataContext.
 */
#region Usings

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

using Tomers.WPF.Localization;

using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using Common.UI.Helpers;
using Common.Utils;

using ZALRIRO.Common.Utils;

using NormeRa.Reporting;
using NormeRa.PelviVan.Data;
using NormeRa.ViewModels.OrderSettings;

#endregion

namespace NormeRa.ViewModels
{
    public class ReportSettingsViewModel : ViewModelBase
    {
        #region Fields

        private IReportSettingsBase _reportSettings;
        private readonly IReport _report;
        private string _title = string.Empty;

        private ICommand _deleteCommand;
        private ICommand _addCommand;

        /// <summary>
        /// Built once in the constructor for the current user, report and data context, and never
        /// replaced afterwards since its setter is private.
        /// </summary>
        private TransactionReportSettingCollection _transactionReportSettingsCollection;

        /// <summary>
        /// These two fields only cache the last control built; the view getters overwrite them on
        /// every read.
        /// </summary>
        private object _globalView;
        private object _userSpecificView;

        #endregion

        #region Constructors

        /// <summary>
        /// Title and ReportSettings go through their setters so change notifications are raised,
        /// while _report has no setter and is assigned directly.
        /// </summary>
        public ReportSettingsViewModel(string title, User currentUser, IReportSettingsBase reportSettingsBase, IReport report, ISalesDataContext context)
        {
            Title = title;
            ReportSettings = reportSettingsBase;
            TransactionReportSettingsCollection =
                new TransactionReportSettingCollection(currentUser, report, context, false);
            _report = report;
        }

        #endregion

        #region Properties

        public ImageSource IconLarge
        {
            get
            {
                // A missing icon yields null instead of a conversion; otherwise a fresh bitmap
                // source is produced on each read.
                if (Report.LargeIcon == null) return null;
                return Report.LargeIcon.ToBitmapSource(true);
            }
        }

        public ImageSource IconSmall
        {
            get
            {
                if (Report.SmallIcon == null) return null;
                return Report.SmallIcon.ToBitmapSource(true);
            }
        }

        public object GlobalView
        {
            get
            {
                // Settings without a custom view leave _globalView untouched, and nothing else
                // sets it, so the getter returns null for them.
                if (ReportSettings is IReportSettingsWithCustomView customSettings)
                {
                    // Creation is marshalled onto the dispatcher thread when an application
                    // exists; without one the control is created on the calling thread.
                    _globalView = Application.Current?.Dispatcher != null
                        ? Application.Current.Dispatcher.Invoke<object>(() => customSettings.CreateGlobalViewControl())
                        : customSettings.CreateGlobalViewControl();

                    if (_globalView is FrameworkElement fe)
                    {
                        // Bindings inside the custom control resolve against the report settings
                        // rather than this view model.
                        fe.DataContext = ReportSettings;
                    }
                }

                return _globalView;
            }
        }

        public object UserSpecificView
        {
            get
            {
                // Same pattern as GlobalView: rebuilt on each read and null for settings that
                // provide no custom view.
                if (ReportSettings is IReportSettingsWithCustomView customSettings)
                {
                    _userSpecificView = Application.Current?.Dispatcher != null
                        ? Application.Current.Dispatcher.Invoke<object>(() => customSettings.CreateUserSpecificViewControl())
                        : customSettings.CreateUserSpecificViewControl();

                    if (_userSpecificView is FrameworkElement fe)
                    {
                        fe.DataContext = ReportSettings;
                    }
                }

                return _userSpecificView;
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public TransactionReportSettingCollection TransactionReportSettingsCollection
        {
            get { return _transactionReportSettingsCollection; }
            private set
            {
                _transactionReportSettingsCollection = value;
                OnPropertyChanged("TransactionReportSettingsCollection");
            }
        }

        public IReportSettingsBase ReportSettings
        {
            get { return _reportSettings; }
            private set
            {
                _reportSettings = value;
                OnPropertyChanged("ReportSettings");
            }
        }

        public IReport Report => _report;

        #endregion

        #region Commands

        public ICommand AddCommand
        {
            get
            {
                // Created lazily on first access, so the localized label is translated only once.
                return _addCommand ?? (_addCommand = new RelayCommand(AddCommandExecuted, AddCommandCanExecute,
                    LanguageDictionary.Current.Translate<string>("Loc.Common.Add", "Text", "Add")));
            }
        }

        private void AddCommandExecuted(object param)
        {
            var dataGrid = GetDataGridFromCommandParameter(param);
            // The grid's Tag must hold an IReportCollectionSetting; any other Tag makes this cast
            // throw.
            var customSetting = (IReportCollectionSetting)dataGrid.Tag;

            // Only values not yet present are offered: for example possible {A, B, C} with actual
            // {B} shows A and C, using default equality of the pairs.
            var selectedItems =
                Services.Get<IObjectSelector>().Show(typeof(KeyValuePair<object, string>),
                    customSetting.PossibleValues.Except(customSetting.ActualValues),
                    new[] { "Value" }, new[] { "Value" }, false, true);

            // A null result leaves the setting unchanged.
            if (selectedItems != null)
            {
                customSetting.AddValues(selectedItems);
            }
        }

        private bool AddCommandCanExecute(object param)
        {
            return GetDataGridFromCommandParameter(param) != null;
        }

        public ICommand DeleteCommand
        {
            get
            {
                return _deleteCommand ?? (_deleteCommand = new RelayCommand(DeleteCommandExecuted,
                    DeleteCommandCanExecute,
                    LanguageDictionary.Current.Translate<string>("Loc.Common.Delete", "Text", "Delete")));
            }
        }

        private void DeleteCommandExecuted(object param)
        {
            DataGrid dataGrid = GetDataGridFromCommandParameter(param);
            var customSetting = (IReportCollectionSetting)dataGrid.Tag;
            // Removes whatever rows are currently selected in the grid, which may be several.
            customSetting.DeleteValues(dataGrid.SelectedItems);
        }

        private bool DeleteCommandCanExecute(object param)
        {
            return GetDataGridFromCommandParameter(param) != null;
        }

        /// <summary>
        /// Accepts the DataGrid itself, or a MenuItem whose ContextMenu was opened on a
        /// DataGridRow, in which case the grid is found by walking up from that row; anything else
        /// gives null, which disables both commands.
        /// </summary>
        private DataGrid GetDataGridFromCommandParameter(object param)
        {
            if (param is DataGrid grid) return grid;

            if (!(param is MenuItem menuItem) ||
                !(menuItem.Parent is ContextMenu contextMenu) ||
                !(contextMenu.PlacementTarget is DataGridRow dataGridRow))
                return null;

            grid = UIHelper.TryFindParent<DataGrid>(dataGridRow);
            return grid;
        }

        #endregion
    }
}
