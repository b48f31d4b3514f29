using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Common.Utils.Misc;
using Common.UI.Helpers;

namespace Common.UI.MVVM
{
    /// <summary>
    /// Base for screen models. It provides change notification that can be suspended for a full
    /// refresh, close requests, an optional dialog window and validation through IDataErrorInfo.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDataErrorInfo
    {
		protected ViewModelBase() { }

        private bool _onGoingFullRefresh;

        #region IsInDesignMode
        private System.Windows.Window _presenter;

        private static bool? _isInDesignMode;

        /// <summary>
        /// Gets a value indicating whether the control is in design mode
        /// (running under Blend or Visual Studio).
        /// </summary>
        public static bool IsInDesignModeStatic
        {
            get
            {
                // Evaluated once and cached for the process. The designer overrides the default
                // value of IsInDesignModeProperty, so the metadata default shows whether a
                // designer is running.
                if (!_isInDesignMode.HasValue)
                {
                    var prop = DesignerProperties.IsInDesignModeProperty;
                    _isInDesignMode =
                        (bool)DependencyPropertyDescriptor
                          .FromProperty(prop, typeof(FrameworkElement))
                          .Metadata.DefaultValue;
                }

                return _isInDesignMode.Value;
            }
        }

        #endregion

        /// <summary>
        /// Returns the user-friendly name of this object.
        /// Child classes can override it to determine the value on-demand.
        /// </summary>
        public virtual string Display
        {
            get { return "ViewModelBase"; }
        }

        /// <summary>
        /// Warns the developer if this object does not have
        /// a public property with the specified name. This 
        /// method only exists when the VERIFY symbol is defined.
        /// </summary>
        ///

        #region DEBUG

        [System.Diagnostics.Conditional("VERIFY")]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (propertyName == null)
            {
                // don't throw parent pase method will rise exception
                return;
            }

            // TypeDescriptor also finds properties supplied by custom type descriptors, not only
            // reflected ones.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;

                if (this.ThrowOnInvalidPropertyName)
                    throw new Exception(msg);
                else
                    System.Diagnostics.Debug.Fail(msg);
            }
        }

        /// <summary>
        /// Returns whether an exception is thrown, or if a Debug.Fail() is used
        /// when an invalid property name is passed to the VerifyPropertyName method.
        /// The default value is false, but subclasses used by unit tests might 
        /// override this property's getter to return true.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }
        #endregion // Debugging Aides

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        protected void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            InnerOnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        private void InnerOnPropertyChanged(string propertyName)
        {
            // During a full refresh every notification is dropped. A single all-properties
            // notification replaces them when the refresh ends.
            if (OnGoingFullRefresh)
            {
                return;
            }

            UIHelper.OnPropertyChanged(this, this.PropertyChanged, propertyName, this.LegacyMode);
        }

        public bool LegacyMode { get; protected set; }

        public bool RevisionInsteadOfVersion { get; set; }

        #endregion // INotifyPropertyChanged Members

        #region Events
        public event EventHandler RequestClose;
        #endregion

        #region methods

        public bool OnGoingFullRefresh
        {
            get
            {
                return _onGoingFullRefresh;
            }
            internal set
            {
                // The flag is cleared before notifying, or InnerOnPropertyChanged would drop this
                // notification too. A null name tells WPF bindings that every property changed.
                // Nested DoFullRefresh scopes are not counted, so the first time false is set the
                // refresh ends.
                if (_onGoingFullRefresh && !value)
                {
                    _onGoingFullRefresh = false;
                    this.InnerOnPropertyChanged(null);
                }
                else
                {
                    _onGoingFullRefresh = value;
                }
            }
        }

        /// <summary>
        /// Notifications are suspended for the life of the returned wrapper.
        /// </summary>
        public UsingWrapper<ViewModelBase> DoFullRefresh()
        {
            return FullRefreshHelper.New(this);
        }

        public virtual void OnClosing(object sender, System.ComponentModel.CancelEventArgs e) { }

        protected virtual void Close()
        {
            // Copied to a local, so a handler removed between the check and the call cannot cause
            // a null invocation.
            var handler = this.RequestClose;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        #endregion

        #region Dialog
        /// <summary>
        /// Gets or sets a dialog presenter of this child, if any.
        /// </summary>
        public Window Presenter
        {
            get
            {
                return this._presenter;
            }
            set
            {
                // Assigning the same window again neither notifies nor calls OnSetPresenter.
                if (this._presenter == value)
                    return;

                this._presenter = value;
                this.OnPropertyChanged("Presenter");
                OnSetPresenter();
            }
        }

        /// <summary>
        /// Gets or sets dialog result of this child, if any.
        /// </summary>
        public bool? DialogResult
        {
            get
            {
                if (this.Presenter == null)
                    return null;

                return this.Presenter.DialogResult;
            }
            set
            {
                // WPF also throws when the window was not shown with ShowDialog. A successful set
                // closes the window.
                if (this.Presenter == null)
                    throw new InvalidOperationException("Open window by calling IDialog.Show() before setting DialogResult.");

                this.Presenter.DialogResult = value;
            }
        }

        public virtual void OnSetPresenter()
        {
        }
        #endregion

        public bool IsInDesignMode
        {
            get { return IsInDesignModeStatic; }
        }

        /// <summary>
        /// Error is the whole-object message, looked up with an empty column name. The base indexer
        /// returns null, so HasError stays false until a subclass overrides the indexer.
        /// </summary>
        public virtual bool HasError
        {
            get { return !String.IsNullOrEmpty(Error); }
        }
        public virtual string Error
        {
            get { return this[string.Empty]; }
        }
        /// <summary>
        /// Null or empty means the column has no error.
        /// </summary>
        public virtual string this[string columnName]
        {
            get
            {
                return null;
            }
        }
    }
}
