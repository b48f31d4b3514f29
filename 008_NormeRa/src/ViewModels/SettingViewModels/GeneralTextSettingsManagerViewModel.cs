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
        /// Runs on every activation but builds the three tabs only on the first, so edits not yet
        /// ended survive switching away and back.
        /// </summary>
        public void Init()
        {
            if (TransactionGeneralTexts != null)
            { return; }

            TransactionGeneralTexts = new GeneralTextSettingsViewModel(GeneralTextScope.Transaction, Context, _currentUser);
            UserGroupGeneralTexts = new GeneralTextSettingsViewModel(GeneralTextScope.UserGroup, Context, _currentUser);
            UserGeneralTexts = new GeneralTextSettingsViewModel(GeneralTextScope.User, Context, _currentUser);
            // All three tabs are activated here: a tab loads its texts only when activated, and
            // the plain tab items that show them never set IsActive.
            TransactionGeneralTexts.IsActive = true;
            UserGroupGeneralTexts.IsActive = true;
            UserGeneralTexts.IsActive = true;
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
