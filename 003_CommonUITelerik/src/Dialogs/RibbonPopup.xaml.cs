/*
 * User control for a popup that holds ribbon tabs, extra content, a busy state and accept and
 * cancel commands. Each of these is a dependency property, so XAML and callers can bind to it. The
 * ContentProperty attribute routes content placed between the control's XAML tags into
 * AdditionalContent. The properties only wrap GetValue and SetValue, and the constructor only
 * loads the markup through InitializeComponent.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;
using Telerik.Windows.Controls;
using Common.UI.Helpers;

namespace Common.UITelerik.Dialogs
{
    [ContentProperty("AdditionalContent")]
    public partial class RibbonPopup : UserControl
    {
        /// <summary>
        /// These fields come from the UIHelper in Common.UI.Helpers, not the UIHelper in
        /// Common.UITelerik.Classes, and each call takes no arguments.
        /// </summary>
        public static readonly DependencyProperty AdditionalContentProperty = UIHelper.RegisterDependencyProperty();
        public static readonly DependencyProperty RibbonTabsProperty = UIHelper.RegisterDependencyProperty();
        public static readonly DependencyProperty IsBusyProperty = UIHelper.RegisterDependencyProperty();
        public static readonly DependencyProperty AcceptCommandProperty = UIHelper.RegisterDependencyProperty();
        public static readonly DependencyProperty CancelCommandProperty = UIHelper.RegisterDependencyProperty();
        public static readonly DependencyProperty RadRibbonViewContentProperty = UIHelper.RegisterDependencyProperty();

        #region Properties
        public object AdditionalContent
        {
            get { return GetValue(AdditionalContentProperty); }
            set { SetValue(AdditionalContentProperty, value); }
        }

        /// <summary>
        /// The getter casts the stored value, so anything bound here must be an IEnumerable of
        /// RadRibbonTab.
        /// </summary>
        public IEnumerable<RadRibbonTab> RibbonTabs
        {
            get { return (IEnumerable<RadRibbonTab>)GetValue(RibbonTabsProperty); }
            set { SetValue(RibbonTabsProperty, value); }
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        /// <summary>
        /// Both command getters cast to DelegateCommand, so a bound command of another ICommand
        /// type would fail on read.
        /// </summary>
        public DelegateCommand AcceptCommand
        {
            get { return (DelegateCommand)GetValue(AcceptCommandProperty); }
            set { SetValue(AcceptCommandProperty, value); }
        }

        public DelegateCommand CancelCommand
        {
            get { return (DelegateCommand)GetValue(CancelCommandProperty); }
            set { SetValue(CancelCommandProperty, value); }
        }

        public object RadRibbonViewContent
        {
            get { return GetValue(RadRibbonViewContentProperty); }
            set { SetValue(RadRibbonViewContentProperty, value); }
        }

        #endregion

        public RibbonPopup()
        {
            this.InitializeComponent();
        }
    }
}
