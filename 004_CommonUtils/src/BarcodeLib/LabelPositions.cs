namespace BarcodeLib
{
    /// <summary>
    /// Supported positions for the barcode label
    /// </summary>
    public enum LabelPositions
    {
        /// <summary>
        /// Label will appear at top left of the barcode image
        /// </summary>
        TOPLEFT,
        /// <summary>
        /// Label will appear at top center of the barcode image
        /// </summary>
        TOPCENTER,
        /// <summary>
        /// Label will appear at top right of the barcode image
        /// </summary>
        TOPRIGHT,
        /// <summary>
        /// Label will appear at bottom left of the barcode image
        /// </summary>
        BOTTOMLEFT,
        /// <summary>
        /// Label will appear at bottom center of the barcode image
        /// </summary>
        BOTTOMCENTER,
        /// <summary>
        /// Label will appear at bottom right of the barcode image
        /// </summary>
        BOTTOMRIGHT
    }
}
