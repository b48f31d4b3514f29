/*
 * Exposes one value of type T to bindings through a getter and an optional setter, so the cell
 * keeps no copy of the value and every read goes back to the getter.
 */
using System;
using System.Runtime.CompilerServices;
using Common.Utils;

namespace NormeRa.ViewModels.OrderSettings
{
	public class Cell2<T> : Observable
	{
		private bool _isReadOnly;
		private bool _isEmpty;
		private readonly Action<T> _setter;
		private readonly Func<T> _getter;

		public Cell2(Func<T> getter, Action<T> setter, bool isReadOnly = false, bool isEmpty = false)
		{
			if (getter == null)
			{
				throw new ArgumentNullException("getter");
			}

			IsEmpty = isEmpty;

			IsReadOnly = isReadOnly;
			_setter = setter;
			_getter = getter;
		}

		/// <summary>
		/// Without a setter, assignments are dropped silently and no change is raised; IsReadOnly
		/// is not checked here.
		/// </summary>
		public T Value
		{
			get
			{
				return _getter();
			}
			set
			{
				if (_setter == null)
					return;

				_setter(value);
				OnPropertyChanged("Value");
			}
		}

		/// <summary>
		/// Lets owners refresh bindings after the data behind the getter changed by some other
		/// route.
		/// </summary>
		public void NotifyValueChanged()
		{
			OnPropertyChanged("Value");
		}

		public bool IsEmpty
		{
			get { return _isEmpty; }
			set { 
				_isEmpty = value;
				OnPropertyChanged("IsEmpty"); 
			}
		}

		public bool IsReadOnly
		{
			get { return _isReadOnly; }
			set
			{
				_isReadOnly = value;
				OnPropertyChanged("IsReadOnly");
			}
		}

		// Casting magic //
		public static implicit operator T(Cell2<T> cell)
		{
			return cell.Value;
		}
	}
}
