using System.Windows;
using System.Windows.Media.Animation;

namespace NormeRa.Views
{
    /// <summary>
    /// Interaction logic for SplashScreenWindow.xaml
    /// </summary>
    public partial class SplashScreenWindow
    {
        /// <summary>
        /// The window has no behavior beyond its XAML.
        /// </summary>
        public SplashScreenWindow()
        {
            InitializeComponent();
        }
    }
}
