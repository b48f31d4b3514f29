/*
 * Hosts dialog content in a window and, when RememberWindowBounds is set, remembers its position
 * and size per content type. RestoreBounds runs once at SourceInitialized, and SaveBounds runs
 * while closing. Both use one settings section keyed by the content's full type name.
 * RestoreBounds reads ResizeMode and the content type at that point, so DialogContent and SetSize
 * must be set before the window is shown.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using Common.Utils;
using ZALRIRO.Common.Utils;

namespace Common.UI.Windows
{
    /// <summary>
    /// The window that IDialog shows content in. View models are shown through the DataTemplates of
    /// /Common.UI;component/DataTemplates.xaml and of the application's resources. With
    /// <see cref="RememberWindowBounds"/> the position and size are kept per content type in the registered
    /// <see cref="IUserSettings"/>.
    /// </summary>
    public class WindowDialog : Window
    {
        private const string BoundsSection = "Common.UI.WindowDialog";

        public WindowDialog()
        {
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/Common.UI;component/DataTemplates.xaml", UriKind.Relative) });
            SourceInitialized += (s, e) => RestoreBounds();
            Closing += (s, e) =>
            {
                // A cancelled close leaves the window open, so its bounds are not stored then.
                if (!e.Cancel)
                    SaveBounds();
            };
        }

        public bool RememberWindowBounds { get; set; }

        public object DialogContent
        {
            get { return Content; }
            set { Content = value; }
        }

        /// <summary>
        /// Sets the size; a dimension left null follows the content.
        /// </summary>
        public void SetSize(int? width, int? height, bool canResize)
        {
            if (width.HasValue)
                Width = width.Value;
            if (height.HasValue)
                Height = height.Value;

            // For example, SetSize(500, null, true) sets Width to 500, lets the height follow the
            // content through SizeToContent.Height, and allows resizing.
            if (!width.HasValue && !height.HasValue)
                SizeToContent = SizeToContent.WidthAndHeight;
            else if (!width.HasValue)
                SizeToContent = SizeToContent.Width;
            else if (!height.HasValue)
                SizeToContent = SizeToContent.Height;
            else
                SizeToContent = SizeToContent.Manual;

            ResizeMode = canResize ? ResizeMode.CanResize : ResizeMode.NoResize;
        }

        /// <summary>
        /// With no content the key is null, and bounds are then neither restored nor saved.
        /// </summary>
        private string BoundsKey => DialogContent?.GetType().FullName;

        private void RestoreBounds()
        {
            var settings = Services.TryGet<IUserSettings>();
            if (!RememberWindowBounds || settings == null || BoundsKey == null)
                return;

            // Stored as "left;top;width;height" in invariant culture.
            var parts = settings.Get(BoundsSection, BoundsKey)?.Split(';');
            // Any value without exactly four parts, or with any part that does not parse below, is
            // ignored, and the window keeps its default placement.
            if (parts == null || parts.Length != 4)
                return;
            var values = new double[4];
            for (int i = 0; i < 4; i++)
            {
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                    return;
            }

            // Bounds that lie off the virtual screen (e.g. a removed monitor) are ignored.
            if (values[0] < SystemParameters.VirtualScreenLeft || values[1] < SystemParameters.VirtualScreenTop
                || values[0] + values[2] > SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth
                || values[1] + values[3] > SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight)
                return;

            // Manual placement keeps the startup location (such as CenterOwner) from overriding
            // the restored Left and Top.
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = values[0];
            Top = values[1];
            // A fixed-size dialog keeps the size from SetSize, and only its position is restored.
            if (ResizeMode != ResizeMode.NoResize)
            {
                SizeToContent = SizeToContent.Manual;
                Width = values[2];
                Height = values[3];
            }
        }

        private void SaveBounds()
        {
            var settings = Services.TryGet<IUserSettings>();
            // A minimized or maximized window stores nothing, so only normal-state bounds are
            // remembered.
            if (!RememberWindowBounds || settings == null || BoundsKey == null || WindowState != WindowState.Normal)
                return;

            // The "R" format round-trips each double, so RestoreBounds parses back exactly the
            // stored values.
            settings.Set(BoundsSection, BoundsKey, string.Join(";",
                new[] { Left, Top, ActualWidth, ActualHeight }.Select(v => v.ToString("R", CultureInfo.InvariantCulture))));
        }
    }
}
