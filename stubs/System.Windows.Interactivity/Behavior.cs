// Stand-in for System.Windows.Interactivity (Blend SDK behaviours): Behavior<T> attached to a DependencyObject.
using System;
using System.Windows;

namespace System.Windows.Interactivity
{
	public abstract class Behavior<T> where T : DependencyObject
	{
		public T AssociatedObject { get; private set; }

		public void Attach(DependencyObject dependencyObject)
		{
			// This stub throws on a second Attach even with the same object, which Blend's
			// Behavior ignores.
			if (AssociatedObject != null)
				throw new InvalidOperationException("The behavior is already attached.");
			AssociatedObject = (T)dependencyObject;
			OnAttached();
		}

		public void Detach()
		{
			if (AssociatedObject == null)
				return;
			OnDetaching();
			AssociatedObject = null;
		}

		protected virtual void OnAttached()
		{
		}

		protected virtual void OnDetaching()
		{
		}
	}
}
