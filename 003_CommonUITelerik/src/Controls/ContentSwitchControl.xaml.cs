/*
 * A user control that shows a header, a list of views and the view picked from that list, all set
 * through four dependency properties. Its XAML binds to these properties on the control itself.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using Common.UI.Helpers;

namespace Common.UITelerik.Controls
{
  public partial class ContentSwitchControl : UserControl
  {
    public static readonly DependencyProperty HeaderProperty = UIHelper.RegisterDependencyProperty();

    public static readonly DependencyProperty ViewsProperty = UIHelper.RegisterDependencyProperty();

    /// <summary>
    /// Binds two-way by default, so a view picked inside the control is written back to the bound
    /// source without Mode=TwoWay.
    /// </summary>
    public static readonly DependencyProperty SelectedViewProperty = UIHelper.RegisterDependencyProperty(new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public static readonly DependencyProperty ListItemTemplateProperty = UIHelper.RegisterDependencyProperty();

    public ContentSwitchControl()
    {
      InitializeComponent();

      // Only LayoutRoot gets the control as DataContext, so inner elements bind to the control's
      // own properties. Bindings placed on the control from outside keep the DataContext inherited
      // from its parent.
      LayoutRoot.DataContext = this;
    }

    public string Header
    {
      get { return (string) GetValue(HeaderProperty); }
      set { SetValue(HeaderProperty, value); }
    }

    public IEnumerable Views
    {
      get { return (IEnumerable) GetValue(ViewsProperty); }
      set { SetValue(ViewsProperty, value); }
    }

    public object SelectedView
    {
      get { return GetValue(SelectedViewProperty); }
      set { SetValue(SelectedViewProperty, value); }
    }

    public DataTemplate ListItemTemplate
    {
      get { return (DataTemplate) GetValue(ListItemTemplateProperty); }
      set { SetValue(ListItemTemplateProperty, value); }
    }
  }
}
