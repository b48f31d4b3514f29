namespace BarcodeLib
{
    /// <summary>
    /// Supported barcode image positions.
    /// </summary>
    public enum AlignmentPositions
    {
        /// <summary>
        /// Barcode image will be centered within the picture box or saving.
        /// </summary>
        CENTER,

        /// <summary>
        /// Barcode image will be placed to the left of the picture box or saving.
        /// </summary>
        LEFT,

        /// <summary>
        /// Barcode image will be placed to the right of the picture box or saving.
        /// </summary>
        RIGHT
    }
}
