/*
 * A control that renders its Text into the read-only BarcodeImageSource through
 * BarcodeGenerator.RenderToCode128Image. Any change to Text, ForceStarSymbols or RenderText
 * regenerates the image, and Text is coerced to carry '*' at both ends while ForceStarSymbols is
 * true.
 */
using System.Windows;
using Common.Utils;

namespace Common.UI
{
	public partial class BarcodeImage
	{
		public BarcodeImage()
		{
			InitializeComponent();
			// Bindings in the control's XAML resolve against its own properties.
			DataContext = this;
		}

		#region Text
		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		/// <summary>
		/// Defaults to an empty string. The coercion below runs before the change callback, so the
		/// image is always drawn from the coerced text.
		/// </summary>
		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register(nameof(Text), typeof(string),
				typeof(BarcodeImage), new FrameworkPropertyMetadata("", TextChangedCallback, CoerceTextCallback));

	    private static void TextChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
	    {
	        var obj = (BarcodeImage)d;
	        obj.UpdateImage();
	    }

	    /// <summary>
	    /// Adds only the missing '*' at either end: "123" becomes "*123*", "*123" becomes "*123*",
	    /// and "*123*" is unchanged. Non-string values, and all values while the flag is false,
	    /// pass through unchanged.
	    /// </summary>
	    private static object CoerceTextCallback(DependencyObject d, object baseValue)
	    {
	        var obj = d as BarcodeImage;
	        if (baseValue is string text && obj.ForceStarSymbols)
	        {
	            if (!text.StartsWith("*"))
	            {
	                text = "*" + text;
	            }

	            if (!text.EndsWith("*"))
	            {
	                text += "*";
	            }

	            return text;

	        }

	        return baseValue;
	    }
        #endregion


        #region ForceStarSymbols
        public bool ForceStarSymbols
        {
            get => (bool)GetValue(ForceStarSymbolsProperty);
            set => SetValue(ForceStarSymbolsProperty, value);
        }

        /// <summary>
        /// Defaults to true, so stars are added unless this is turned off.
        /// </summary>
        public static readonly DependencyProperty ForceStarSymbolsProperty =
            DependencyProperty.Register(nameof(ForceStarSymbols), typeof (bool),
                typeof (BarcodeImage), new UIPropertyMetadata(true, ForceStarSymbolsChanged));

        /// <summary>
        /// Coercion of Text is re-run here, so toggling this flag adds or removes stars
        /// from the current Text.
        /// </summary>
        private static void ForceStarSymbolsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = (BarcodeImage)d;
            obj.CoerceValue(TextProperty);
            obj.UpdateImage();
        }
        #endregion


        #region RenderText
        /// <summary>
        /// Defaults to false. A change regenerates the image.
        /// </summary>
        public static readonly DependencyProperty RenderTextProperty =
            DependencyProperty.Register(nameof(RenderText), typeof(bool),
                typeof(BarcodeImage), new UIPropertyMetadata(false, RenderTextChanged));

        public bool RenderText
        {
            get => (bool)GetValue(RenderTextProperty);
            set => SetValue(RenderTextProperty, value);
        }
        private static void RenderTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = (BarcodeImage)d;
            obj.UpdateImage();
        }
        #endregion

        private void UpdateImage()
        {
            // The generator draws bars only (its flag adds the quiet zone); RenderText shows the
            // readable text under the image in the XAML.
            BarcodeImageSource = BitmapHelper.ToBitmapSource(BarcodeGenerator.RenderToCode128Image(Text, 1, false));
        }

        #region BarcodeImageSource

        public System.Windows.Media.ImageSource BarcodeImageSource
        {
            get => (System.Windows.Media.ImageSource)GetValue(BarcodeImageSourceProperty);
            private set => SetValue(BarcodeImageSourcePropertyKey, value);
        }

        private static readonly DependencyPropertyKey BarcodeImageSourcePropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(BarcodeImageSource), typeof(System.Windows.Media.ImageSource), typeof(BarcodeImage), new UIPropertyMetadata(null));

        /// <summary>
        /// Public read-only identifier; only the class can set the value, through the private key.
        /// </summary>
        public static readonly DependencyProperty BarcodeImageSourceProperty = BarcodeImageSourcePropertyKey.DependencyProperty;

        #endregion
    }
}
