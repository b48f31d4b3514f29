using System;
using NormeRa.ViewModels;

namespace NormeRa.Views
{
    /// <summary>
    /// The login window. The login command gets the PasswordBox as its parameter; the window closes
    /// when the view model asks.
    /// </summary>
    public partial class WindowLogin
    {
        public WindowLogin(LoginViewModel viewModel)
        {
            if (viewModel == null) throw new ArgumentNullException(nameof(viewModel));

            InitializeComponent();
            DataContext = viewModel;
            viewModel.RequestClose += (o, e) => Close();
            viewModel.Presenter = this;
        }
    }
}
