using System.Windows.Controls;

namespace NormeRa.Reports.FactoryOrder.MixedReports
{
    /// <summary>
    /// Custom settings view of the factory order report; its DataContext is FactoryOrderReportSettings.
    /// </summary>
    public partial class FactoryOrderReportSettingsView : UserControl
    {
        public FactoryOrderReportSettingsView()
        {
            InitializeComponent();
        }
    }
}
