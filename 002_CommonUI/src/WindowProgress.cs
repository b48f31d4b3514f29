using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Tomers.WPF.Localization;
using ZALRIRO.Common.Utils;

namespace Common.UI
{
    /// <summary>
    /// The progress window that IProgress shows: a caption, a status line, a progress bar (0-100, a negative
    /// value makes it indeterminate) and an optional Cancel button. Workers report through
    /// <see cref="IProgressContext"/> from any thread and close the window with <see cref="Finish"/>. After Cancel,
    /// <see cref="Canceled"/> is true; if the work has not finished within the force-cancel time, the window closes
    /// and <see cref="CancelForced"/> is true.
    /// </summary>
    public class WindowProgress : Window, IProgressContext
    {
        private readonly TextBlock _status = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 4) };
        private readonly ProgressBar _progressBar = new ProgressBar { Minimum = 0, Maximum = 100, Height = 18 };
        private readonly Button _cancelButton;
        private readonly TimeSpan? _forceCancelTime;
        private volatile bool _canceled;
        private volatile bool _cancelForced;
        private volatile bool _finished;

        public WindowProgress()
            : this(null)
        {
        }

        public WindowProgress(string title = null, string caption = null, bool isCancelButtonVisible = false, TimeSpan? forceCancelTime = null)
        {
            Title = title ?? LanguageDictionary.Current.Translate<string>("Loc.Common.Progress.Title", "Text", "Please wait");
            IsCancelButtonVisible = isCancelButtonVisible;
            _forceCancelTime = forceCancelTime;

            Width = 400;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var panel = new StackPanel { Margin = new Thickness(10) };
            if (!string.IsNullOrEmpty(caption))
                panel.Children.Add(new TextBlock { Text = caption, TextWrapping = TextWrapping.Wrap, FontWeight = FontWeights.Bold });
            panel.Children.Add(_status);
            panel.Children.Add(_progressBar);
            _cancelButton = new Button
            {
                Content = LanguageDictionary.Current.Translate<string>("Loc.Common.ButtonCancel", "Content", "Cancel"),
                IsCancel = true,
                MinWidth = 80,
                Margin = new Thickness(0, 8, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                Visibility = isCancelButtonVisible ? Visibility.Visible : Visibility.Collapsed
            };
            _cancelButton.Click += (s, e) => RequestCancel();
            panel.Children.Add(_cancelButton);
            Content = panel;

            // Finish may come before the window is shown; it then closes as soon as it is.
            ContentRendered += (s, e) =>
            {
                if (_finished)
                    Close();
            };
        }

        public bool Canceled => _canceled;

        public bool CancelForced => _cancelForced;

        public bool IsCancelButtonVisible { get; }

        public void UpdateProgress(double progress)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _progressBar.IsIndeterminate = progress < 0;
                if (progress >= 0)
                    _progressBar.Value = Math.Min(progress, 100);
            }));
        }

        public void UpdateStatus(string status)
        {
            Dispatcher.BeginInvoke(new Action(() => _status.Text = status));
        }

        public void Finish()
        {
            _finished = true;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (IsVisible)
                    Close();
            }));
        }

        /// <summary>
        /// The user cannot close the window while the work runs; closing it counts as Cancel when Cancel is offered.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!_finished && !_cancelForced)
            {
                e.Cancel = true;
                if (IsCancelButtonVisible)
                    RequestCancel();
            }
            base.OnClosing(e);
        }

        private void RequestCancel()
        {
            if (_canceled)
                return;
            _canceled = true;
            _cancelButton.IsEnabled = false;
            UpdateStatus(LanguageDictionary.Current.Translate<string>("Loc.Common.Progress.Cancelling", "Text", "Cancelling..."));

            if (_forceCancelTime.HasValue)
            {
                var timer = new DispatcherTimer { Interval = _forceCancelTime.Value };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    if (_finished)
                        return;
                    _cancelForced = true;
                    Close();
                };
                timer.Start();
            }
        }
    }
}
