using System.Drawing;
using ZXing.OneD;

namespace Common.Utils.GenCode128
{
    /// <summary>
    /// Draws Code 128 barcodes. The bar pattern comes from ZXing's Code128Writer.
    /// </summary>
    public static class Code128Rendering
    {
        // Code 128 asks for a quiet zone of at least ten modules on each side.
        private const int QuietWidth = 10;

        /// <summary>
        /// Each module of the pattern is barWeight pixels wide and the image is height pixels
        /// tall, white with black bars.
        /// </summary>
        public static Image MakeBarcodeImage(string text, int barWeight, bool addQuietZone, int height)
        {
            bool[] modules = new Code128Writer().encode(text);
            int quiet = addQuietZone ? QuietWidth : 0;
            int width = (modules.Length + 2 * quiet) * barWeight;

            var image = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(image))
            {
                graphics.Clear(Color.White);
                for (int i = 0; i < modules.Length; i++)
                {
                    if (modules[i])
                        graphics.FillRectangle(Brushes.Black, (i + quiet) * barWeight, 0, barWeight, height);
                }
            }
            return image;
        }
    }
}
