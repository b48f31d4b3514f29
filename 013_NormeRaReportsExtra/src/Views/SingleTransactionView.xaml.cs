/*
 * Code-behind for the view returned by UnionReportSettings.CreateUserSpecificViewControl; it only
 * loads its XAML content.
 */
using System.Windows.Controls;

namespace NormeRa.Reports.Extra.Views
{
    /// <summary>
    /// Interaction logic for SingleTransactionView.xaml
    /// </summary>
    public partial class SingleTransactionView : UserControl
    {
        public SingleTransactionView()
        {
            InitializeComponent();
        }
    }
}
