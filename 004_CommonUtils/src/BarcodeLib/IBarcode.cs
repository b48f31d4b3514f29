using System.Collections.Generic;

namespace BarcodeLib
{
    /// <summary>
    /// Common members of a barcode encoder.
    /// </summary>
    internal interface IBarcode
    {
        string Encoded_Value { get; }

        string RawData { get; }

        /// <summary>
        /// Encoding problems are collected here instead of thrown.
        /// </summary>
        List<string> Errors { get; }
    }
}
