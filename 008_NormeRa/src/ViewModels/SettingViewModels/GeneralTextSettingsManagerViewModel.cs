using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.UserManagement;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.SettingViewModels
{
    /// <summary>
    /// Hosts three tabs of custom text field settings, one each for orders, user groups and users.
    /// </summary>
    public class GeneralTextSettingsManagerViewModel : BaseSettingsViewModel
    {
        #region Private Fields

        private readonly IUser _currentUser;

        #endregion

        #region Constructors

        public GeneralTextSettingsManagerViewModel(ISalesDataContext context, IUser currentUser) : base(context)
        {
            _currentUser = currentUser;
        }
        #endregion

        #region Public Properties

        public override string Display
        {
            get { return LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabGeneralTexts", "Header", "General texts"); }
        }

        #endregion

        #region Protected Methods

        protected override void OnIsActiveChanged()
        {
            base.OnIsActiveChanged();
            if (IsActive)
            { Init(); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Runs on every activation and rebuilds all three tabs, so edits not yet ended in the old
        /// instances are dropped.
        /// </summary>
        public void Init()
        {
            TransactionGeneralTexts = new GeneralTextSettingsViewModel(GeneralTextScope.Transaction, Context, _currentUser);
            UserGroupGeneralTexts = new GeneralTextSettingsViewModel(GeneralTextScope.UserGroup, Context, _currentUser);
            UserGeneralTexts = new GeneralTextSettingsViewModel(GeneralTextScope.User, Context, _currentUser);
            // Only the order tab is activated here; the other two are left for when they are
            // shown.
            TransactionGeneralTexts.IsActive = true;
        }

        public GeneralTextSettingsViewModel TransactionGeneralTexts { get; private set; }
        public GeneralTextSettingsViewModel UserGroupGeneralTexts { get; private set; }
        public GeneralTextSettingsViewModel UserGeneralTexts { get; private set; }

        /// <summary>
        /// The tabs exist only after the first activation, hence the null checks.
        /// </summary>
        public override void EndEdit()
        {

            if (TransactionGeneralTexts != null)
            { TransactionGeneralTexts.EndEdit(); }

            if (UserGroupGeneralTexts != null)
            { UserGroupGeneralTexts.EndEdit(); }

            if (UserGeneralTexts != null)
            { UserGeneralTexts.EndEdit(); }
        }
        #endregion
    }
}
