/*
 * Adjusts WPF window chrome through user32 calls, extracts an assembly's associated icon as a WPF
 * ImageSource, and defers focusing an element to the dispatcher. Both HideWindowButtons overloads
 * read the current window style, clear the WS_SYSMENU bit and write the rest back, so every other
 * style bit is kept.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace Common.Utils
{
    public static class ChromeHelper
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        private const int GWL_STYLE = -16;
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        private const int WS_SYSMENU = 0x80000;

        public static void HideWindowButtons(Window window)
        {
            // WindowInteropHelper gives a zero handle until the window's native handle exists, so
            // this overload needs the window to be shown or its source initialized first.
            var hwnd = new WindowInteropHelper(window).Handle;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }

        public static void HideWindowButtons(IntPtr windowHandle)
        {
            SetWindowLong(windowHandle, GWL_STYLE, GetWindowLong(windowHandle, GWL_STYLE) & ~WS_SYSMENU);
        }

        public static ImageSource GetAssemblyIcon(Assembly assembly)
        {
            try
            {
                var icon = System.Drawing.Icon.ExtractAssociatedIcon(assembly.ManifestModule.Name);
                var bitmap = icon.ToBitmap();
                IntPtr hBitmap = bitmap.GetHbitmap();

                ImageSource imgs = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                        hBitmap, IntPtr.Zero, Int32Rect.Empty,
                        System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

                return imgs;
            }
            catch
            {
                // Any exception while extracting or converting the icon gives null rather than
                // propagating.
                return null;
            }
        }

        public static void BackgroundFocus(this UIElement el)
        {
            Action focusAction = () =>
            {
                el.Focus();
            };
            // Background priority runs the focus call after pending higher-priority dispatcher
            // work such as layout and rendering, so the element is ready when it is focused.
            el.Dispatcher.BeginInvoke(DispatcherPriority.Background, focusAction);
        }
    }
}
