// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): view model base, command, localization
// manager, tree helper and the plain controls that the program's XAML names. Not the vendor's code.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows.Controls
{
	public abstract class ViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	public class DelegateCommand : ICommand
	{
		private readonly Action<object> _execute;
		private readonly Predicate<object> _canExecute;

		public event EventHandler CanExecuteChanged;

		public DelegateCommand(Action<object> execute) : this(execute, null)
		{
		}

		public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
		{
			_execute = execute ?? throw new ArgumentNullException(nameof(execute));
			_canExecute = canExecute;
		}

		public bool CanExecute(object parameter)
		{
			return _canExecute == null || _canExecute(parameter);
		}

		public void Execute(object parameter)
		{
			_execute(parameter);
		}

		public void InvalidateCanExecute()
		{
			CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	public class LocalizationManager
	{
		/// <summary>
		/// The stand-in controls carry no built-in texts, so a key that no override handles has none.
		/// </summary>
		public virtual string GetStringOverride(string key)
		{
			return null;
		}
	}

	public static class ParentOfTypeExtensions
	{
		/// <summary>
		/// The nearest ancestor of type T, through the visual tree and, where that ends, the logical tree.
		/// </summary>
		public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
		{
			DependencyObject parent = GetParent(element);
			while (parent != null && !(parent is T))
			{
				parent = GetParent(parent);
			}
			return (T)parent;
		}

		private static DependencyObject GetParent(DependencyObject element)
		{
			DependencyObject parent = element is Visual || element is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(element) : null;
			return parent ?? LogicalTreeHelper.GetParent(element);
		}
	}

	public class RadBusyIndicator : ContentControl
	{
		public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(RadBusyIndicator),
			new PropertyMetadata(false, (d, e) => ((RadBusyIndicator)d).IsEnabled = !(bool)e.NewValue));

		/// <summary>
		/// While busy the content takes no input.
		/// </summary>
		public bool IsBusy
		{
			get { return (bool)GetValue(IsBusyProperty); }
			set { SetValue(IsBusyProperty, value); }
		}
	}

	public class RadRibbonView : TabControl
	{
	}

	public class RadRibbonTab : TabItem
	{
	}

	public class RadListBox : ListBox
	{
	}
}
