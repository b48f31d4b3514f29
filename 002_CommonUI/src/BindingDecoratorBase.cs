using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Common.UI
{
    /// <summary>
    /// A markup extension that wraps a <see cref="System.Windows.Data.Binding"/>: derived classes set up the
    /// binding through the forwarded properties and the extension provides the binding's value.
    /// </summary>
    [MarkupExtensionReturnType(typeof(object))]
    public abstract class BindingDecoratorBase : MarkupExtension
    {
        private Binding _binding = new Binding();

        /// <summary>
        /// The wrapped binding.
        /// </summary>
        [Browsable(false)]
        public Binding Binding
        {
            get { return _binding; }
            set { _binding = value; }
        }

        public PropertyPath Path
        {
            get { return _binding.Path; }
            set { _binding.Path = value; }
        }

        public object Source
        {
            get { return _binding.Source; }
            set { _binding.Source = value; }
        }

        public BindingMode Mode
        {
            get { return _binding.Mode; }
            set { _binding.Mode = value; }
        }

        public IValueConverter Converter
        {
            get { return _binding.Converter; }
            set { _binding.Converter = value; }
        }

        /// <summary>
        /// Provides the value of the wrapped binding for the target property.
        /// </summary>
        public override object ProvideValue(IServiceProvider provider)
        {
            return _binding.ProvideValue(provider);
        }

        /// <summary>
        /// Gets the object and dependency property the extension is applied to; false when the target is
        /// not a dependency property (e.g. inside a template, where the target is a shared placeholder).
        /// </summary>
        protected bool TryGetTargetItems(IServiceProvider provider, out DependencyObject target, out DependencyProperty dp)
        {
            target = null;
            dp = null;
            if (provider == null)
                return false;

            var service = provider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            if (service == null)
                return false;

            target = service.TargetObject as DependencyObject;
            dp = service.TargetProperty as DependencyProperty;
            return target != null && dp != null;
        }
    }
}
