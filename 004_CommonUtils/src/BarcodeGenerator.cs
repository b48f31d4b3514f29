/*
 * Renders text as a Code 128 barcode image, handing the caller's bar weight and quiet-zone choice
 * to Code128Rendering.
 */
using Common.Utils.GenCode128;
using System.Drawing;

namespace Common.Utils
{
    public class BarcodeGenerator
    {
        public static Image RenderToCode128Image(string text, int barWeight = 1, bool addQuitZone = false)
        {
            return Code128Rendering.MakeBarcodeImage(text, barWeight, addQuitZone, 100);
        }
    }
}
