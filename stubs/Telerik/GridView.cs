// Stand-in for Telerik UI for WPF (RadGridView and its columns and event arguments): a WPF DataGrid with
// the events and members the program uses. Not the vendor's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
	public class RadGridView : DataGrid
	{
		/// <summary>
		/// Raised after a new ItemsSource is taken.
		/// </summary>
		public event EventHandler<EventArgs> DataLoaded;

		/// <summary>
		/// A DataGrid has no filter row, so the stand-in never filters and never raises these two.
		/// </summary>
		public event EventHandler<GridViewFilteringEventArgs> Filtering;

		public event EventHandler<GridViewFilteredEventArgs> Filtered;

		public new event EventHandler<SelectionChangeEventArgs> SelectionChanged;

		public void ResetTheme()
		{
			UpdateDefaultStyle();
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			return new GridViewRow();
		}

		protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
		{
			base.OnItemsSourceChanged(oldValue, newValue);
			DataLoaded?.Invoke(this, EventArgs.Empty);
		}

		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			base.OnSelectionChanged(e);
			SelectionChanged?.Invoke(this, new SelectionChangeEventArgs(e.RemovedItems.Cast<object>().ToList(), e.AddedItems.Cast<object>().ToList())
			{
				OriginalSource = this
			});
		}
	}

	public class GridViewDataColumn : DataGridBoundColumn
	{
		public Type DataType { get; set; }

		public bool IsFilterable { get; set; }

		public BindingBase DataMemberBinding
		{
			get { return Binding; }
			set { Binding = value; }
		}

		/// <summary>
		/// When set, a cell shows its row's item through this template instead of the bound text.
		/// </summary>
		public DataTemplate CellTemplate { get; set; }

		protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
		{
			if (CellTemplate != null)
			{
				var presenter = new ContentPresenter { ContentTemplate = CellTemplate };
				presenter.SetBinding(ContentPresenter.ContentProperty, new Binding());
				return presenter;
			}
			var text = new TextBlock();
			if (Binding != null)
			{
				text.SetBinding(TextBlock.TextProperty, Binding);
			}
			return text;
		}

		protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
		{
			var box = new TextBox();
			if (Binding != null)
			{
				box.SetBinding(TextBox.TextProperty, Binding);
			}
			return box;
		}
	}

	public class SelectionChangeEventArgs : EventArgs
	{
		public SelectionChangeEventArgs(IList<object> removedItems, IList<object> addedItems)
		{
			RemovedItems = removedItems;
			AddedItems = addedItems;
		}

		public IList<object> AddedItems { get; }

		public IList<object> RemovedItems { get; }

		/// <summary>
		/// The grid whose own selection changed.
		/// </summary>
		public object OriginalSource { get; set; }
	}
}

namespace Telerik.Windows.Controls.GridView
{
	public class GridViewRow : DataGridRow
	{
	}

	public class GridViewFilteringEventArgs : EventArgs
	{
	}

	public class GridViewFilteredEventArgs : EventArgs
	{
	}
}
