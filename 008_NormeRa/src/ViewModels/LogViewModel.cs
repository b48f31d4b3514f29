/*
 * Holds log messages sorted oldest first for display, under a localized title that falls back to
 * "Log".
 */
namespace NormeRa.ViewModels
{
    using Common.UI.MVVM;
    using NormeRa.PelviVan.Data;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Tomers.WPF.Localization;

    public class LogViewModel : ViewModelBase
    {
        private ObservableCollection<LogMessage> _logMessages;

        public LogViewModel(IEnumerable<LogMessage> logMessages)
        {
            if (logMessages == null)
                throw new ArgumentNullException(nameof(logMessages));
            // The sequence is enumerated once and copied in Date order, so later changes to the
            // source are not seen here.
            LogMessages = new ObservableCollection<LogMessage>(logMessages.OrderBy(o => o.Date));
        }

        public override string Display => LanguageDictionary.Current.Translate<string>("Loc.Sales.LogViewModel.Display", "Text", "Log");

        public ObservableCollection<LogMessage> LogMessages
        {
            get => _logMessages;
            // Assigning a new collection raises PropertyChanged so bound views switch to it.
            set
            {
                this._logMessages = value;
                this.OnPropertyChanged(nameof(LogMessages));
            }
        }
    }
}
