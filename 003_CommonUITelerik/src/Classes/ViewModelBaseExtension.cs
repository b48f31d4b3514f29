/*
 * Base view model for Telerik WPF views. It adds counted busy state that can spread up a parent
 * chain, locked asynchronous refreshes, chained property notifications and re-evaluation of
 * commands. A view fires LoadedCommand, which leads through OnLoaded to a full Refresh. Refresh
 * runs the subclass's OnRefresh on a thread-pool task and drops property notifications while a
 * full refresh is running. Afterwards it raises one all-properties notification and re-evaluates
 * commands on the UI dispatcher. A generic subclass exposes the parent with its concrete type and
 * can search the ancestors by type.
 */
using Common.Utils.Misc;
using ZALRIRO.Common.Utils;
using System.Threading.Tasks;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Common.UITelerik.Interfaces;
using System.ComponentModel;
using Tomers.WPF.Localization;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Common.UITelerik.Classes
{
    public abstract class ViewModelBaseExtension : ViewModelBase, IDataErrorInfo, IViewModelBaseExtension, ICloneable<IViewModelBaseExtension>
    {
        public event EventHandler RequestClose;
        /// <summary>
        /// Refresh awaits this lock unless useLock is false, so locked refreshes of one instance
        /// run one after another. The Lock object it yields is disposed when Refresh's using block
        /// ends.
        /// </summary>
        public LockOptions RefreshLock { get; } = new LockOptions(1, 1);

        public DelegateCommand LoadedCommand { get; set; }
        /// <summary>
        /// InvalidateCommands re-queries the CanExecute of these commands. SetCommands replaces the
        /// whole list rather than adding to it.
        /// </summary>
        public List<DelegateCommand> Commands { get; private set; }

        public IViewModelBaseExtension ParentViewModel { get; protected set; }
        /// <summary>
        /// When true, SetBusy applies each busy change to the parent as well, and keeps climbing
        /// while each ancestor also has this set.
        /// </summary>
        public bool SetParentAsBusy { get; protected set; }

        public bool IsAutoInvalidateEnabled { get; set; }
        /// <summary>
        /// When the list is empty, every property change except IsBusy and InstanceIsBusy queues
        /// InvalidateCommands. When it has entries, only the listed names do.
        /// </summary>
        public List<string> AutoInvalidateProperties { get; }

        // If true, will refresh parent commands when this viewmodel refreshes commands.
        public bool InvalidateParent { get; set; }

        private const int SelectionDelay = 150; // A hack to wait for a selection change in the case of a refresh.
        /// <summary>
        /// Maps a property name to the names raised after it. AddPropertyChain fills it and
        /// OnPropertyChanged reads it.
        /// </summary>
        private readonly Dictionary<string, List<string>> _propertyChangedChain;

        private RadWindow _radWindowPresenter;
        private RadRibbonWindow _radRibbonWindowPresenter;

        // Only access while holding _busyLock
        private uint _busyValue;
        private readonly object _busyLock = new object();

        /// <summary>
        /// While this is true, OnPropertyChanged drops every notification.
        /// </summary>
        private bool _ongoingFullRefresh;

        public Dispatcher MainDispatcher => Application.Current.Dispatcher;

        protected string _text;
        public virtual string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                OnPropertyChanged("Text");
            }
        }

        /// <summary>
        /// Counts nested busy requests: true increments the count and false decrements it. Two
        /// overlapping refreshes move the count 0, 1, 2, 1, 0. InstanceIsBusy is raised on every
        /// change, but IsBusy only on the steps from 0 to 1 and from 1 to 0.
        /// </summary>
        public bool InstanceIsBusy
        {
            get
            {
                return _busyValue > 0;
            }
            set
            {
                lock (_busyLock)
                {
                    bool wentBusy = false;
                    if (value)
                    {
                        wentBusy = _busyValue == 0;
                        ++_busyValue;
                    }
                    else
                    {
                        wentBusy = _busyValue == 1;
                        --_busyValue;
                    }

                    OnPropertyChanged("InstanceIsBusy");
                    if (wentBusy)
                    {
                        OnPropertyChanged("IsBusy");
                    }
                }
            }
        }

        /// <summary>
        /// Reading gives only this instance's state. Setting goes through SetBusy, so the change
        /// also reaches parents that are linked through SetParentAsBusy.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return InstanceIsBusy;
            }
            set
            {
                SetBusy(this, value);
            }
        }

        /// <summary>
        /// IDataErrorInfo support: Error asks the indexer with an empty name, and the indexer
        /// reports no error unless a subclass overrides it.
        /// </summary>
        public virtual string Error => this[string.Empty];
        public virtual string this[string columnName] => null;

        protected ZALRIRO.Common.Utils.ILogWriterFactory _logWriterFactory;
        protected ZALRIRO.Common.Utils.ILogWriter _log;

        protected IDialogService _dialogService;

        public ViewModelBaseExtension()
        {
            Commands = new List<DelegateCommand>();
            AutoInvalidateProperties = new List<string>();
            _propertyChangedChain = new Dictionary<string, List<string>>();

            LoadedCommand = new DelegateCommand(LoadedCommand_Execute);
        }

        public ViewModelBaseExtension(IViewModelBaseExtension parent) : this()
        {
            ParentViewModel = parent;
        }

        /// <summary>
        /// With a factory, _log writes under the runtime type's name. With a null factory, _log
        /// stays null and Refresh skips logging.
        /// </summary>
        public ViewModelBaseExtension(IViewModelBaseExtension parent, ILogWriterFactory logWriterFactory, IDialogService dialogService) : this(parent)
        {
            _logWriterFactory = logWriterFactory;
            _log = _logWriterFactory?.CreateWriter(GetType().Name);
            _dialogService = dialogService;
        }

        protected void SetCommands(params DelegateCommand[] commands)
        {
            Commands = commands.ToList();
        }

        /// <summary>
        /// If the parent implements ISelections and already lists this instance as selected, the
        /// method waits SelectionDelay milliseconds and refreshes only if the instance is still
        /// selected. In every other case it refreshes at once. The refresh is always a full one.
        /// </summary>
        protected virtual async Task OnLoaded()
        {
            // This is a hack, the view dispatches this call when it is loaded. In some cases the item is already
            // selected when the selection logic is attached to SelectionChanged so the SelectionChanged event didn't fire at all.

            ISelections selectorParent = ParentViewModel as ISelections;
            if (selectorParent != null && selectorParent.SelectedItems.Contains(this))
            {
                await Task.Delay(SelectionDelay);

                // Verify that we are still selected.
                if (!selectorParent.SelectedItems.Contains(this))
                {
                    return;
                }
            }

            // Perform a full refresh when the control is loaded.
            // The view will dispatch the command when it is loaded.
            await Refresh(fullRefresh: true);
        }

        /// <summary>
        /// Target of LoadedCommand; the command parameter is not used.
        /// </summary>
        protected async void LoadedCommand_Execute(object parameter)
        {
            await OnLoaded();
        }

        /// <summary>
        /// Repeated calls for the same key append to its list. A duplicate target is still raised
        /// only once per notification, because OnPropertyChanged records the names it has already
        /// raised.
        /// </summary>
        protected void AddPropertyChain(string keyPropertyName, params string[] targetPropertyNames)
        {
            if (!_propertyChangedChain.ContainsKey(keyPropertyName))
            {
                _propertyChangedChain.Add(keyPropertyName, new List<string>());
            }

            foreach (var name in targetPropertyNames)
            {
                _propertyChangedChain[keyPropertyName].Add(name);
            }
        }

        /// <summary>
        /// Lets other objects raise a notification on this view model through the same chain and
        /// auto-invalidate logic.
        /// </summary>
        public void OnPropertyChangedPublic([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Starts with an empty list of raised names, so each top-level notification can raise
        /// every chained property once.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new List<string>(), propertyName);
        }

        /// <summary>
        /// With fullRefresh true, the name is replaced by null, which WPF bindings read as all
        /// properties changed. Chained names are raised recursively, and calledProperties stops
        /// cycles. With chains A to B and B to A, raising A adds and raises B, then B adds and
        /// raises A, and that second A finds B already listed and stops.
        /// </summary>
        public virtual void OnPropertyChanged(List<string> calledProperties, [CallerMemberName] string propertyName = null, bool fullRefresh = false)
        {
            if (fullRefresh)
            {
                propertyName = null;
            }

            // This check comes after the null substitution, so Refresh's closing notification gets
            // through only because Refresh clears the flag first.
            if (_ongoingFullRefresh) return; // When refreshing, do not send message.

            // propertynames; IsBusy and InstanceBusy should not cause command validations.
            if (IsAutoInvalidateEnabled && propertyName != "IsBusy" && propertyName != "InstanceIsBusy") 
            {
                if (AutoInvalidateProperties.Count == 0 || AutoInvalidateProperties.Contains(propertyName))
                {
                    // BeginInvoke queues the re-evaluation on the UI dispatcher without waiting,
                    // so it runs after the current notification has finished.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => { InvalidateCommands(); }));
                }
            }

            base.OnPropertyChanged(propertyName);

            if (propertyName != null)
            {
                if (_propertyChangedChain.ContainsKey(propertyName))
                {
                    foreach (var key in _propertyChangedChain[propertyName])
                    {
                        if (!calledProperties.Contains(key))
                        {
                            calledProperties.Add(key);
                            OnPropertyChanged(calledProperties, key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the busy update and OnRefresh on a thread-pool task, then a continuation that runs
        /// whether OnRefresh succeeded or threw. The continuation logs any exception instead of
        /// rethrowing it, so awaiting Refresh completes normally. Because the continuation itself
        /// is awaited, the lock stays held until commands are re-evaluated and the callback has
        /// run.
        /// </summary>
        public async Task Refresh(bool fullRefresh = false, bool minorRefresh = false, 
            Action<IViewModelBaseExtension> refreshCompleted = null, bool ignoreParent = false, bool useLock = true)
        {
            Lock mutex = null;
            if (useLock)
            {
                mutex = await RefreshLock.WaitAsync();
            }
            using (mutex)
            {
                await Task.Run(async () =>
                {
                    // With ignoreParent true, the busy change stays on this instance only.
                    SetBusy(this, true, ignoreParent);

                    if (fullRefresh)
                    {
                        _ongoingFullRefresh = true;
                    }

                    await OnRefresh(minorRefresh);
                }).ContinueWith(x =>
                {
                    if (x.Exception != null)
                    {
                        _log?.Error(x.Exception);
                    }

                    // The flag is cleared before the notification so that OnPropertyChanged does
                    // not drop it. Passing true turns it into a single all-properties
                    // notification.
                    if (fullRefresh)
                    {
                        _ongoingFullRefresh = false;
                        OnPropertyChanged(new List<string>(), "Refresh", true);
                    }

                    SetBusy(this, false, ignoreParent);
                    // Invoke runs synchronously on the UI thread, so command re-evaluation and
                    // OnRefreshCompleted finish before the callback below runs.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        InvalidateCommands();
                        OnRefreshCompleted();
                    }));

                    if (refreshCompleted != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() => { refreshCompleted.Invoke(this); }));
                    }
                });
            }
        }

        /// <summary>
        /// Subclasses load their data here. It runs on a thread-pool thread and receives
        /// minorRefresh unchanged from Refresh.
        /// </summary>
        protected virtual async Task OnRefresh(bool minorRefresh)
        {
            await Task.CompletedTask;
        }

        protected virtual void OnRefreshCompleted() { }

        /// <summary>
        /// The recursive call leaves ignoreParent false, so the change climbs while each level has
        /// SetParentAsBusy set and a parent.
        /// </summary>
        private void SetBusy(IViewModelBaseExtension current, bool value, bool ignoreParent = false)
        {
            current.InstanceIsBusy = value;
            if (!ignoreParent && current.SetParentAsBusy && current.ParentViewModel != null)
            {
                SetBusy(current.ParentViewModel, value);
            }
        }

        /// <summary>
        /// Re-queries CanExecute on every command in Commands, then asks the parent to do the same
        /// when InvalidateParent is set.
        /// </summary>
        public virtual void InvalidateCommands()
        {
            foreach (DelegateCommand command in Commands)
            {
                command.InvalidateCanExecute();
            }
            if (InvalidateParent && ParentViewModel != null)
            {
                ParentViewModel.InvalidateCommands();
            }
        }

        /// <summary>
        /// Only raises RequestClose; closing the view is left to whoever subscribes.
        /// </summary>
        public virtual void Close()
        {
            RequestClose?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Assigning the same window again returns early, so the notification and
        /// OnSetRadWindowPresenter run only on a real change. RadRibbonWindowPresenter follows the
        /// same rule.
        /// </summary>
        public RadWindow RadWindowPresenter
        {
            get
            {
                return _radWindowPresenter;
            }
            set
            {
                if (_radWindowPresenter == value)
                {
                    return;
                }

                _radWindowPresenter = value;
                OnPropertyChanged("RadWindowPresenter");
                OnSetRadWindowPresenter();
            }
        }

        /// <summary>
        /// Override to provide additional logic for setting the view for the viewmodel.
        /// Automatically called when RadWindowPresenter is set.
        /// </summary>
        public virtual void OnSetRadWindowPresenter() { }

        /// <summary>
        /// Kept for compatibility with RadWindowPresenter.
        /// Prefer to use RadRibbonWindowPresenter when possible.
        /// </summary>
        public RadRibbonWindow RadRibbonWindowPresenter
        {
            get
            {
                return _radRibbonWindowPresenter;
            }
            set
            {
                if (_radRibbonWindowPresenter == value)
                {
                    return;
                }

                _radRibbonWindowPresenter = value;
                OnPropertyChanged("RadRibbonWindowPresenter");
                OnSetRadRibbonWindowPresenter();
            }
        }

        /// <summary>
        /// Override to provide additional logic for setting the view for the viewmodel.
        /// Automatically called when RadRibbonWindowPresenter is set.
        /// </summary>
        public virtual void OnSetRadRibbonWindowPresenter() { }

        /// <summary>
        /// Reading takes the RadWindow's result and falls back to the ribbon window when that
        /// result is null or there is no RadWindow. Writing prefers the RadWindow and throws when
        /// neither presenter is set.
        /// </summary>
        public bool? DialogResult
        {
            get
            {
                return RadWindowPresenter?.DialogResult ?? RadRibbonWindowPresenter?.DialogResult;
            }
            set
            {
                if (RadWindowPresenter != null)
                {
                    RadWindowPresenter.DialogResult = value;
                }
                else if (RadRibbonWindowPresenter != null)
                {
                    RadRibbonWindowPresenter.DialogResult = value;
                }
                else
                {
                    throw new System.InvalidOperationException("Open window by calling IDialogService interface before setting DialogResult.");
                }
            }
        }

        /// <summary>
        /// Returns the localized message with min and max filled into {0} and {1} when intValue
        /// lies outside the inclusive range, and otherwise an empty string. With min 1 and max 10,
        /// 11 gives the message and 10 gives an empty string. With the defaults, any negative value
        /// fails.
        /// </summary>
        public string ValidateInteger(int intValue, int min = 0, int max = int.MaxValue)
        {
            var errorText = LanguageDictionary.Current.Translate<string>("Loc.SalesPro.Common.Error.NotInteger",
                "Text", "Syötetyn arvon täytyy olla kokonaisluku väliltä {0} - {1}");

            errorText = string.Format(errorText, min, max);

            if (intValue < min || intValue > max)
            {
                return errorText;
            }

            return string.Empty;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares with the original Commands,
        /// the chain dictionary, both locks, the parent and the RequestClose subscribers.
        /// </summary>
        public IViewModelBaseExtension Clone()
        {
            return (IViewModelBaseExtension)MemberwiseClone();
        }
    }

    public abstract class ViewModelBaseExtension<TParent> : ViewModelBaseExtension, IViewModelBaseExtension<TParent> where TParent : IViewModelBaseExtension
    {
        /// <summary>
        /// Hides the base property with the parent's concrete type. The getter casts the stored
        /// base value and the setter writes into it.
        /// </summary>
        public new TParent ParentViewModel
        {
            get { return (TParent)base.ParentViewModel; }
            protected set { base.ParentViewModel = value; }
        }

        public ViewModelBaseExtension(TParent parent, ILogWriterFactory logWriterFactory, IDialogService dialogService) : base(parent, logWriterFactory, dialogService) { }
        public ViewModelBaseExtension(TParent parent) : base(parent) { }

        /// <summary>
        /// Find the first parent of type TViewModel
        /// </summary>
        public TViewModel GetParentOfType<TViewModel>() where TViewModel : class, IViewModelBaseExtension
        {
            TViewModel target = null;

            // Tests each ancestor, starting with the immediate parent, and stops at the first
            // match. The loop ends only once a match is found, so callers rely on such an ancestor
            // existing.
            IViewModelBaseExtension parent = ParentViewModel;
            do
            {
                if (parent is TViewModel)
                {
                    target = parent as TViewModel;
                }
                parent = parent.ParentViewModel;
            }
            while (target == null);

            return target;
        }
    }
}
