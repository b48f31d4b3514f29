/*
 * A ribbon-hosting WPF user control that restarts the "SavedAnimation" storyboard whenever the
 * messenger reports a saved context, moving that work onto the UI thread when needed. On load it
 * creates a quick access toolbar, resizes and realigns several named parts of the ribbon template,
 * and sets the localized header of the pricing contextual tab group. Clicks on ribbon buttons
 * commit any pending DataGrid row edit before the command runs and then restore focus. Mouse
 * handlers for the collection settings grid swallow mouse events, except presses inside
 * checkboxes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Controls.Ribbon;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Common.UI.Helpers;
using Common.UI.MVVM;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan;
using Tomers.WPF.Localization;

namespace NormeRa.Views
{
    /// <summary>
    /// Interaction logic for MainViewWithRibbon.xaml
    /// </summary>
    public partial class MainViewWithRibbon : UserControl, IListener
    {
        /// <summary>
        /// Resolved once in the constructor and used for verbose tracing by the constructor and the
        /// load handlers.
        /// </summary>
        private ILogWriter _log;

        /// <summary>
        /// Gets The Current Running Animation
        /// </summary>
        private Storyboard _runningAnimation;

        public MainViewWithRibbon()
        {
            _log = Services.Get<ILogWriter>();
            _log.Verbose("MainViewWithRibbon() start");
            InitializeComponent();
            _log.Verbose("MainViewWithRibbon initialized");
            // The template tweaks wait for Loaded because named template parts can only be found
            // after the ribbon's template has been applied.
            Loaded += MainViewWithRibbon_Loaded;
            // Once registered, ReceiveMessage can be called from any thread, so it checks the
            // dispatcher before touching UI.
            Messenger.Register(this, PublicMessages.ContextSaved);

            // to get ribbon button click event
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(FocusHandler));
            _log.Verbose("MainViewWithRibbon() end");
        }

        public object ReceiveMessage(Message message, object param)
        {
            if (message == PublicMessages.ContextSaved)
            {
                // On the UI thread the animation starts at once; otherwise BeginInvoke queues it
                // without waiting, so this method returns before the animation starts.
                if (Dispatcher.CheckAccess())
                {
                    PlaySavedAnimation();
                }
                else
                {
                    Dispatcher.BeginInvoke(new Action(PlaySavedAnimation));
                }
            }

            // No reply value is sent back to the messenger.
            return null;
        }

        private void PlaySavedAnimation()
        {
            // FindResource throws when the key is missing, so the null check only covers a
            // resource that is not a Storyboard.
            var storyboard = FindResource("SavedAnimation") as Storyboard;
            if (storyboard != null)
            {
                if (_runningAnimation != null)
                {
                    // Stopping the earlier run against the same element lets a quick second save
                    // restart the animation rather than overlap it.
                    _runningAnimation.Stop(this);
                }

                // Passing true makes the storyboard controllable, which the later Stop(this) call
                // needs in order to act on it.
                storyboard.Begin(this, true);
                _runningAnimation = storyboard;
            }
        }

        /// <summary>
        /// Fixes JIRA WDA-1041 by manually setting BitmapScalingMode
        /// The <see cref="RibbonButton"/>'s image is sometimes blurry o
        /// due to style usage (see JIRA WDA-1041).
        /// </summary>
        private void RibbonButton_Loaded(object sender, RoutedEventArgs e)
        {
            _log.Verbose("RibbonButton_Loaded() start");
            var ribbonButton = sender as FrameworkElement;
            if (ribbonButton == null)
            {
                return;
            }
            // Looks up parts by their template names; a button whose template lacks them is left
            // unchanged.
            var textBlockHeader = UIHelper.FindChild<TextBlock>(ribbonButton, "PART_TextBlock1");
            if (textBlockHeader != null)
            {
                textBlockHeader.Margin = new Thickness(0);
            }
            var imageIcon = UIHelper.FindChild<Image>(ribbonButton, "PART_Image");
            if (imageIcon != null)
            {
                RenderOptions.SetBitmapScalingMode(imageIcon, BitmapScalingMode.HighQuality);
            }
            _log.Verbose("RibbonButton_Loaded() end");
        }

        private void MainViewWithRibbon_Loaded(object sender, RoutedEventArgs e)
        {
            _log.Verbose("MainViewWithRibbon_Loaded()");
            // Assigned before the template lookups below, which change the margins of the quick
            // access toolbar host parts.
            Ribbon.QuickAccessToolBar = new RibbonQuickAccessToolBar();

            // this removes the space between ribbon and it's content
            (Ribbon.Template.FindName("QatTopHostLeftBorder", Ribbon) as FrameworkElement).Margin = new Thickness(0, 3, 0, 0);
            (Ribbon.Template.FindName("QatTopHostRightBorder", Ribbon) as FrameworkElement).Margin = new Thickness(0, 3, 0, 0);
            // this moves the application title up to the same level as the the ribbon (also fixes 8px wide unknown blue border)
            (Ribbon.Template.FindName("PART_TitleHost", Ribbon) as FrameworkElement).Margin = new Thickness(3, -2, 0, 0);
            // import and settings button are 3px to high, set to bottom alignment to fix
            (Ribbon.Template.FindName("applicationMenu", Ribbon) as FrameworkElement).VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            // remove more whitespace
            (Ribbon.Template.FindName("titleBarBackground", Ribbon) as FrameworkElement).Height = 0;
            (Ribbon.Template.FindName("11_T", Ribbon) as FrameworkElement).Height = 0; // this is the frstTabRowBorder, not documented
            // fix quickAccessToolBar
            var quickAccessToolBarExtensionsPresenter = Ribbon.Template.FindName("QatTopHostContentPresenter", Ribbon) as ContentPresenter;
            // Unlike the lookups above, this one is null-checked, so a template without this
            // presenter is simply skipped.
            if (quickAccessToolBarExtensionsPresenter != null)
            {
                // Negative left, top and right margins pull the presenter outward so the toolbar
                // draws directly above the menu.
                quickAccessToolBarExtensionsPresenter.Margin = new Thickness(-5, -2, -6, 0); // draw quickAccessToolBar directly above menu
                quickAccessToolBarExtensionsPresenter.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            }

            // Runs after the template changes, once the tab and its group exist.
            UpdateContextualTabHeaders();
            _log.Verbose("MainViewWithRibbon_Loaded completed");
        }

        private void UpdateContextualTabHeaders()
        {
            // Uses the localized "Text" value for this key, with "Pricing" as the default.
            ContextualTabGroup.Header      = LanguageDictionary.Current.Translate<string>("Loc.Sales.MainViewRibbon.ContextualTabGroupPricing", "Text", "Pricing");
            // The tab is placed in a contextual group by matching its header text, so it copies
            // the group's header exactly.
            PricingTab.ContextualTabGroupHeader = ContextualTabGroup.Header;
        }

        private void PricingContextualTabGroup_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var ribbonContextualTabGroup = sender as RibbonContextualTabGroup;
            // Selects the pricing tab only when the group becomes visible; a change to hidden, or
            // a notification with equal old and new values, is ignored.
            if (ribbonContextualTabGroup != null && ribbonContextualTabGroup.IsVisible && (bool)e.OldValue != (bool)e.NewValue)
            {
                PricingTab.IsSelected = true;
            }
        }

        private void FocusHandler(object sender, RoutedEventArgs eventArgs)
        {
            // Other button clicks bubbling up from the content area are ignored.
            if (!(eventArgs.OriginalSource is RibbonButton))
            {
                return;
            }

            var focusScope = FocusManager.GetFocusScope(this);
            var focusedElement = FocusManager.GetFocusedElement(focusScope);

            var dependencyObject = focusedElement as DependencyObject;
            if (dependencyObject != null)
            {
                // Walks up from the focused element so that a focused cell editor inside a grid is
                // found too.
                var dataGrid = dependencyObject.TryFindParent<DataGrid>();
                if (dataGrid != null)
                {
                    // Commits the whole row and leaves edit mode, so the ribbon command sees the
                    // edited values.
                    dataGrid.CommitEdit(DataGridEditingUnit.Row, true);
                }
            }

            // Moving logical focus to this control and back makes the previously focused element
            // lose focus before it is restored.
            FocusManager.SetFocusedElement(focusScope, this);
            FocusManager.SetFocusedElement(focusScope, focusedElement);
        }

        private void DataGridCollectionSetting_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops mouse-up from bubbling to parent elements.
            e.Handled = true;
        }

        private void DataGridCollectionSetting_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var dependObject = e.OriginalSource as DependencyObject;
            // Checkbox presses are let through so checkboxes can still be toggled.
            if (dependObject != null && dependObject.TryFindParent<CheckBox>() != null)
            {
                //ignore events for checkboxes
                return;
            }

            //ignore all other before bubbling
            e.Handled = true;
        }

        private void EventSetter_OnHandler(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("ADADADADA");
        }
    }
}
