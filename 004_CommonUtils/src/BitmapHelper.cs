/*
 * Converts GDI+ images into WPF BitmapSource objects or BMP-encoded byte arrays. The Image
 * overload copies the image into a new Bitmap, converts that copy and disposes it, so the caller's
 * image stays untouched. The Bitmap overload and ToByteArray dispose their source by default, so
 * callers that keep using the image must pass dispose as false.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Common.Utils
{
    public static class BitmapHelper
    {
        public static BitmapSource ToBitmapSource(this Image source)
        {
            var bitmap = new Bitmap(source);

            var result = ToBitmapSource(bitmap);
            bitmap.Dispose();
            bitmap = null;

            return result;
        }

        public static BitmapSource ToBitmapSource(this Bitmap source, bool dispose = true)
        {
            BitmapSource bitmapSource = null;
            // GetHbitmap creates a GDI bitmap handle, and the finally block releases it with
            // DeleteObject whether or not the conversion succeeds.
            IntPtr ip = source.GetHbitmap();
            try
            {
                bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(
                   ip, IntPtr.Zero, System.Windows.Int32Rect.Empty,
                   System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // A Win32Exception during conversion gives a null result instead of propagating.
                bitmapSource = null;
            }
            finally
            {
                NativeMethods.DeleteObject(ip);
            }

            if (dispose)
            {
                source.Dispose();
            }

            return bitmapSource;
        }

        public static byte[] ToByteArray(this Image source , bool dispose = true)
        {
            byte[] result = null;
            using (var memoryStream = new MemoryStream())
            {
                source.Save(memoryStream, ImageFormat.Bmp);
                result = memoryStream.ToArray();
            }

            if (dispose)
            {
                source.Dispose();
            }
            return result;
        }
    }
}
