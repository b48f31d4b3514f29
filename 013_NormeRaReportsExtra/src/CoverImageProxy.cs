/*
 * Wraps a cover image as bytes plus a show-cover-page flag. When no bytes are given, it generates
 * a 1×1 white bitmap and stores its byte form instead.
 */
using System.Drawing;
using Common.Utils;

namespace NormeRa.Reports.Extra
{
    public class CoverImageProxy
    {
        private readonly byte[] _imageBytes;

        public CoverImageProxy(byte[] imageBytes, bool showCoverPage)
        {
            ShowCoverPage = showCoverPage;
            // A null input is replaced by the generated placeholder, so ImageByte is never null
            // after construction.
            _imageBytes = imageBytes ?? BitmapHelper.ToByteArray(CreateBitmap(), true);
        }

        public byte[] ImageByte => _imageBytes;

        public bool ShowCoverPage { get; set; }

        private Bitmap CreateBitmap()
        {
            var bitmap = new Bitmap(1, 1);
            var g = Graphics.FromImage(bitmap);
            g.FillRectangle(Brushes.White, 0, 0, 1, 1);
            // The Graphics object is disposed before returning, while the bitmap stays alive for
            // the caller to convert.
            g.Dispose();
            return bitmap;
        }
    }
}
