/*
 * View model of a progress dialog that mirrors a ProgressData source: SetProgressData copies its
 * current state, then subscribes to its progress and sub-progress changes. Each progress update
 * sets a percentage and a status text, and once the source is finished it calls Finish, which
 * calls Close once. Each sub-progress change rebuilds every child view model, each bound to one
 * child ProgressData with sub-bars off. Canceled, CancelForced and IsCancelButtonVisible are
 * constant false.
 */
using ZALRIRO.Common.Utils;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using Common.UI.Collections;
using Common.UI.MVVM;
using Common.Utils.Misc;

namespace Common.UI.Controls.Dialogs
{
    public class ProgressDialogViewModel : ViewModelBase, IProgressContext
    {
        private const int MaxSubProgresses = 5;
        private bool _closed;

        /// <summary>
        /// Guards _closed so Finish called from several threads closes only once.
        /// </summary>
        private LockOptions _closedLock = new LockOptions();

        public bool SubProgressBarsVisible
        {
            get => _subProgressBarsVisible;
            set
            {
                _subProgressBarsVisible = value;
                OnPropertyChanged();
            }
        }

        public bool Canceled => false;

        public bool IsCancelButtonVisible => false;

        /// <summary>
        /// Without a ProgressData the dialog starts indeterminate and is driven through
        /// UpdateProgress and UpdateStatus.
        /// </summary>
        public ProgressDialogViewModel(bool subProgressBarsVisible)
        {
            IsIndeterminate = true;
            _subProgressBarsVisible = subProgressBarsVisible;
        }

        public ProgressDialogViewModel(bool subProgressBarsVisible, ProgressData progress)
            : this(subProgressBarsVisible)
        {
            IsIndeterminate = false;
            SetProgressData(progress);
        }

        public ObservableCollectionEx<ProgressDialogViewModel> SubProgresses
        {
            get => _subProgresses;
            set
            {
                _subProgresses = value;
                OnPropertyChanged();
            }
        }

        public double ProgressValue
        {
            get => _progressValue;
            set
            {
                _progressValue = value;
                OnPropertyChanged();
            }
        }

        public string Status
        {
            get => _status;
            set
            {
                _status = value;
                OnPropertyChanged();
            }
        }

        public bool IsIndeterminate
        {
            get => _isIndeterminate;
            set
            {
                _isIndeterminate = value;
                OnPropertyChanged();
            }
        }

        public bool CancelForced => false;

        private double _progressValue;
        private string _status;
        private bool _isIndeterminate;
        private ObservableCollectionEx<ProgressDialogViewModel> _subProgresses;
        private bool _subProgressBarsVisible;

        #region IProgressContext Members

        public void Finish()
        {
            using (_closedLock.Wait())
            {
                if (!_closed)
                {
                    _closed = true;

                    // Without a WPF Application, Close runs at once on the calling thread;
                    // otherwise it is queued on the application dispatcher, and Finish returns
                    // before Close runs.
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => { Close(); }));
                    }
                    else
                    {
                        Close();
                    }
                }
            }
        }

        public void UpdateProgress(double progress)
        {
            ProgressValue = progress;
        }

        public void UpdateStatus(string newStatus)
        {
            Status = newStatus;
        }

        #endregion

        public void SetProgressData(ProgressData progress)
        {
            // Both handlers run once directly so the view shows the current state before any event
            // arrives; the sub-progress handler ignores its event args, so null is passed.
            ProgressData_ProgressChanged(progress);
            SubProgresses_CollectionChanged(progress.SubProgresses, null);
            progress.ProgressChanged += ProgressData_ProgressChanged;
            progress.SubProgresses.CollectionChanged += SubProgresses_CollectionChanged;
        }

        private void SubProgresses_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A sender of any other type leaves SubProgresses unchanged.
            if (sender is ObservableCollectionEx<ProgressData> subProgresses)
            {
                SubProgresses =
                    new ObservableCollectionEx<ProgressDialogViewModel>(
                        subProgresses.Select(x => new ProgressDialogViewModel(false, x)));
            }
        }

        private void ProgressData_ProgressChanged(ProgressData progress)
        {
            // Leaves indeterminate mode as soon as Max is positive, and this handler never sets it
            // back.
            if (progress.Max > 0 && IsIndeterminate)
            {
                IsIndeterminate = false;
            }

            // Progress is scaled by 100, so 0.35 gives a ProgressValue of 35.
            UpdateProgress(progress.Progress * 100);

            // With sub-bars visible the full StatusText is shown; otherwise InnermostStatusText.
            UpdateStatus(_subProgressBarsVisible ? progress.StatusText : progress.InnermostStatusText);

            if (progress.IsFinished)
            {
                Finish();
            }
        }
    }
}
