namespace Common.UITelerik.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using Common.UI.Helpers;

    /// <summary>
    /// The TextWithControl user control.
    /// </summary>
    [ContentProperty("Control")]
    public partial class TextWithControl : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// The <see cref="DependencyProperty"/> for <see cref="ColumnDefinitionText"/>.
        /// </summary>
        public static readonly DependencyProperty ColumnDefinitionTextProperty = UIHelper.RegisterDependencyProperty(
            new PropertyMetadata(ColumnDefinitionTextChanged));

        /// <summary>
        ///  The <see cref="DependencyProperty"/> for <see cref="ColumnDefinitionControl"/>.
        /// </summary>
        public static readonly DependencyProperty ColumnDefinitionControlProperty = UIHelper.RegisterDependencyProperty(
            new PropertyMetadata(ColumnDefinitionControlChanged));

        /// <summary>
        /// The <see cref="DependencyProperty"/> for <see cref="ContentControlStyleProperty"/>.
        /// </summary>
        public static readonly DependencyProperty ContentControlStyleProperty = UIHelper.RegisterDependencyProperty();

        /// <summary>
        /// The <see cref="DependencyProperty"/> for <see cref="ControlProperty"/>.
        /// </summary>
        public static readonly DependencyProperty ControlProperty = UIHelper.RegisterDependencyProperty();

        /// <summary>
        /// The <see cref="DependencyProperty"/> for <see cref="TextProperty"/>.
        /// </summary>
        public static readonly DependencyProperty TextProperty = UIHelper.RegisterDependencyProperty();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TextWithControl"/> class.
        /// </summary>
        public TextWithControl()
        {
            InitializeComponent();
            // The default "A" and "B" shared size groups line up the text and control columns of
            // every instance inside a scope with Grid.IsSharedSizeScope set, so stacked rows share
            // one label width.
            ColumnDefinition colDefText = new ColumnDefinition { SharedSizeGroup = "A" };
            ColumnDefinition colDefControl = new ColumnDefinition { SharedSizeGroup = "B" };
            this.LayoutRoot.ColumnDefinitions.Add(colDefText);
            this.LayoutRoot.ColumnDefinitions.Add(colDefControl);
            // Column definitions set before the control is attached are applied again whenever the
            // DataContext changes.
            this.DataContextChanged += this.TextWithControl_DataContextChanged;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the <see cref="ColumnDefinitionText"/> property.
        /// Allows to set width, Maximum and Minimum values to the Text column 
        /// </summary>
        public ColumnDefinition ColumnDefinitionText
        {
            // Assigning this property replaces the text column at once through its change
            // callback; a null value is not guarded there and would throw when Width is read.
            get { return (ColumnDefinition)this.GetValue(ColumnDefinitionTextProperty); }
            set { this.SetValue(ColumnDefinitionTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="ColumnDefinitionControl"/> property.
        /// Allows to set width, Maximum and Minimum values to the Control column 
        /// </summary>
        public ColumnDefinition ColumnDefinitionControl
        {
            // Assigning this property replaces the control column at once through its change
            // callback; a null value is not guarded there and would throw when Width is read.
            get { return (ColumnDefinition)this.GetValue(ColumnDefinitionControlProperty); }
            set { this.SetValue(ColumnDefinitionControlProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="ContentControlStyleProperty"/> property.
        /// Allows to set the Control style
        /// </summary>
        public Style ContentControlStyle
        {
            get { return (Style)this.GetValue(ContentControlStyleProperty); }
            set { this.SetValue(ContentControlStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="ControlProperty"/> property.
        /// Allows to set the Control
        /// </summary>
        public object Control
        {
            // This is the content property, so a child element declared inside the tag in XAML is
            // assigned here.
            get { return (object)this.GetValue(ControlProperty); }
            set { this.SetValue(ControlProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="TextProperty"/> property.
        /// Allows to set the Text
        /// </summary>
        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        #endregion

        #region Private Methods

        private void TextWithControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Initialize();
        }

        private void Initialize()
        {
            // Both column properties start out null; without these checks the column setters would
            // throw a null reference when reading Width.
            if (this.ColumnDefinitionText != null)
            {
                this.SetColumnDefinitionText();
            }

            if (this.ColumnDefinitionControl != null)
            {
                this.SetColumnDefinitionControl();
            }
        }

        /// <summary>
        /// This method is raised when the <see cref="p:ColumnDefinitionText"/> property is changed.
        /// </summary>
        protected static void ColumnDefinitionTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextWithControl)d).SetColumnDefinitionText();
        }

        /// <summary>
        /// This method is raised when the <see cref="p:ColumnDefinitionControl"/> property is changed.
        /// </summary>
        protected static void ColumnDefinitionControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextWithControl)d).SetColumnDefinitionControl();
        }

        private void SetColumnDefinitionText()
        {
            // The grid always holds exactly two columns, text at index 0 and control at index 1,
            // so removing index 0 and inserting at 0 keeps the control column in place.
            this.LayoutRoot.ColumnDefinitions.RemoveAt(0);
            // A new ColumnDefinition is built instead of reusing the assigned one, since a
            // ColumnDefinition can belong to only one Grid and the same definition may be shared
            // by many rows; only Width and SharedSizeGroup are copied, so minimum and maximum
            // sizes are not applied.
            ColumnDefinition newColDefText = new ColumnDefinition
                                                 {
                                                     Width = this.ColumnDefinitionText.Width, 
                                                     SharedSizeGroup = this.ColumnDefinitionText.SharedSizeGroup
                                                 };
            this.LayoutRoot.ColumnDefinitions.Insert(0, newColDefText);
        }

        private void SetColumnDefinitionControl()
        {
            // Removing index 1 and appending restores the control column as the second one; this
            // relies on the text column staying at index 0.
            this.LayoutRoot.ColumnDefinitions.RemoveAt(1);
            ColumnDefinition newColDefControl = new ColumnDefinition
                                                    {
                                                        Width = this.ColumnDefinitionControl.Width, 
                                                        SharedSizeGroup = this.ColumnDefinitionControl.SharedSizeGroup
                                                    };
            this.LayoutRoot.ColumnDefinitions.Add(newColDefControl);
        }

        #endregion
    }
}
