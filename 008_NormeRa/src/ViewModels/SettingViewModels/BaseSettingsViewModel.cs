using System;
using Common.UI.MVVM;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.SettingViewModels
{
    /// <summary>
    ///     Abstract class with basic things for every settings view.
    /// </summary>
    public abstract class BaseSettingsViewModel : ViewModelBase, System.ComponentModel.IEditableObject
    {
        #region globals

        bool _isActive;

        #endregion

        /// <summary>
        ///     Which settings a view edits: a mix of user and global settings, or global settings only.
        /// </summary>
        public enum SettingsTabScopes
        {
            Mixed,
            OnlyGlobalSettings
        }

        #region constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="BaseSettingsViewModel" /> class.
        /// </summary>
        /// <param name="context">data context.</param>
        protected BaseSettingsViewModel(ISalesDataContext context)
        {
            // Every settings view needs a context, so a null one fails at construction rather than
            // at first use.
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            Context = context;
            // A new view starts clean. It is flagged only once it becomes active.
            NeedsSaving = false;
            SettingsTabScope = SettingsTabScopes.Mixed;
        }

        #endregion

        #region properties

        /// <summary>
        ///     Data context.
        /// </summary>
        internal ISalesDataContext Context { get; private set; }

        /// <summary>
        ///     True if view is active.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set
            {
                _isActive = value;
                OnPropertyChanged(nameof(IsActive));
                OnIsActiveChanged();
            }
        }

        /// <summary>
        ///     Provides event handler for <see cref="IsActive" />.
        /// </summary>
        protected virtual void OnIsActiveChanged()
        {
            // Activating a view marks it as needing saving, even if nothing was edited.
            // Deactivating never clears the flag.
            if (IsActive)
            {
                NeedsSaving = true;
            }
        }

        /// <summary>
        ///     Determines if view contains unsaved data.
        /// </summary>
        public bool NeedsSaving { get; protected set; }

        /// <summary>
        ///     <see cref="SettingsTabScopes" /> of current view.
        /// </summary>
        public SettingsTabScopes SettingsTabScope { get; protected set; }

        #endregion

        #region methods

        public virtual void BeginEdit() { }

        public virtual void CancelEdit() { }

        public virtual void EndEdit() { }

        #endregion
    }
}
