namespace Common.UITelerik.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using Common.Utils.Misc;
    using Telerik.Windows.Controls;

    /// <summary>
    /// This interface is used by the ViewModelBaseExtension.
    /// </summary>
    public interface IViewModelBaseExtension : ICloneable<IViewModelBaseExtension>
    {
        #region Public Events

        /// <summary>
        /// This event is a wrapper for the base ViewModel and is called on RequestClose to shutdown the modal window
        /// that is used to present this view model.
        /// </summary>
        event EventHandler RequestClose;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether the ViewModel is able to call RefreshCommands when NavigationItem is changed 
        /// </summary>
        bool IsAutoInvalidateEnabled { get; set; }
        
        /// <summary>
        /// Gets a value indicating the parent VM for this VM (if any), for deep Windows scenarios.
        /// </summary>
        /// 
        /// <value>
        /// The VM for the parent composed window.
        /// </value>
        IViewModelBaseExtension ParentViewModel { get; }

        /// <summary>
        /// Gets or sets the <see cref="RadWindow"/> presenter for this view model.
        /// </summary>
        RadWindow RadWindowPresenter { get; set; }
        
        /// <summary>
        /// Gets or sets the <see cref="RadRibbonWindow"/> presenter for this view model.
        /// </summary>
        RadRibbonWindow RadRibbonWindowPresenter { get; set; }
        
        /// <summary>
        /// Gets or sets the command that is intended to do the data loading after a view is loaded.
        /// </summary>
        DelegateCommand LoadedCommand { get; set; }

        /// <summary>
        /// Gets a collection of commands that belong to this VM.
        /// </summary>
        List<DelegateCommand> Commands { get; }
        
        /// <summary>
        /// Gets or sets a value indicating if there is any non-complete asynchronous operation.
        /// </summary>
        bool InstanceIsBusy { get; set; }

        /// <summary>
        /// Gets a value indicating if there is any non-complete asynchronous operation.
        /// WARNING This property depends on the InstanceIsBusy property
        /// </summary>
        bool IsBusy { get; set; }

        /// <summary>
        /// Gets a value indicating if there is any the IsBusy property should be set as parent IsBusy.
        /// </summary>
        bool SetParentAsBusy { get; }

        #endregion
                
        #region Public Methods and Operators

        /// <summary>
        /// Executes DelegateCommand.RaiseCanExecuteChanged() method on all the Commands registered in this PTS Instance.
        /// This method should be re-defined by VMs to call their own reference to the execution.
        /// </summary>
        void InvalidateCommands();

        /// <summary>
        /// Refreshes a VM by invaliding commands and raising NotifyPropertyChanged for all properties (if requested).
        /// </summary>
        /// <param name="fullRefresh">
        /// Indicates if this method should also redo collections rather than just updating the already existing ones.
        /// </param>
        /// <param name="minorRefresh">
        /// Indicates if this method should also redo collections but without loosing the previous a selector.
        /// </param>
        /// <param name="refreshCompleted">
        /// Executed when the refresh is completed.
        /// </param>
        /// <param name="ignoreParent">
        /// Indicates if the parent VM refresh should be ignored.
        /// </param>
        /// <param name="useLock">
        /// Indicates if the lock is enable.
        /// </param>
        Task Refresh(
            bool fullRefresh = false,
            bool minorRefresh = false,
            Action<IViewModelBaseExtension> refreshCompleted = null,
            bool ignoreParent = false, 
            bool useLock = true);

        /// <summary>
        /// Wraps the base RaiseProperty changed but it is public, so it can be used outside of this class.
        /// </summary>
        /// <param name="propertyName">The name of the INotifyPropertyChanged property that changed.</param>
        void OnPropertyChangedPublic([CallerMemberName] string propertyName = null);

        #endregion
    }

    /// <summary>
    /// This interface is used by the ViewModelBaseExtension.
    /// </summary>
    /// <typeparam name="TParent">
    /// The type of the parent for this view model.
    /// </typeparam>
    public interface IViewModelBaseExtension<TParent> : IViewModelBaseExtension
         where TParent : IViewModelBaseExtension
    {
        #region Public Properties

        /// <summary>
        /// Gets a value indicating the parent VM for this VM (if any), for deep scenarios.
        /// </summary>
        /// <value>
        /// The VM for the parent container.
        /// </value>
        new TParent ParentViewModel { get; }

        #endregion
    }
}
