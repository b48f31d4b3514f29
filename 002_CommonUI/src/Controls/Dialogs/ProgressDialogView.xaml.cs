/*
 * Code-behind that, on every resize, sets the Subprogresses element's width to the view's actual
 * width less a 20-unit margin.
 */
using System.Windows.Controls;

namespace Common.UI.Controls.Dialogs
{
    public partial class ProgressDialogView
    {
        public ProgressDialogView()
        {
            InitializeComponent();

            this.SizeChanged += ProgressDialogView_SizeChanged;
        }

        private void ProgressDialogView_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            Subprogresses.Width = this.ActualWidth - 20; //margin
        }
    }
}
