namespace BarcodeLib
{
	/// <summary>
	/// Available barcode output file types
	/// </summary>
	public enum SaveTypes
	{
		/// <summary>
		/// JPG file format
		/// </summary>
		JPG,

		/// <summary>
		/// BMP file format
		/// </summary>
		BMP,

		/// <summary>
		/// PNG file format
		/// </summary>
		PNG,

		/// <summary>
		/// GIF file format
		/// </summary>
		GIF,

		/// <summary>
		/// TIFF file format
		/// </summary>
		TIFF,
		/// <summary>
		/// Unspecified.  Used primarily for returning an image object instead of saving a file.
		/// </summary>
		UNSPECIFIED
	}
}
