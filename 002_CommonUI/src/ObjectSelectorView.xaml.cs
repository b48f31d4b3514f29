/*
 * Code-behind that rebuilds the grid's columns and selection mode whenever the view gets a new
 * data context, taking both from an ObjectSelectorViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using Common.UI.ViewModels;

namespace Common.UI
{
    /// <summary>
    /// The view of <see cref="ObjectSelectorViewModel"/>.
    /// </summary>
    public partial class ObjectSelectorView : UserControl
    {
        public ObjectSelectorView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Columns are cleared first, so a null or foreign data context leaves an empty grid
            // instead of the previous model's columns.
            Grid.Columns.Clear();
            if (!(DataContext is ObjectSelectorViewModel viewModel))
                return;

            Grid.SelectionMode = viewModel.AllowMultipleSelection ? DataGridSelectionMode.Extended : DataGridSelectionMode.Single;
            foreach (var column in viewModel.Columns)
                Grid.Columns.Add(column.GenerateColumn(Grid));
        }
    }
}
