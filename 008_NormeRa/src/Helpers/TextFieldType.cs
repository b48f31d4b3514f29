namespace NormeRa.Helpers
{
	/// <summary>
	/// How the importer treats a general text by its stored type code (GeneralText.Type): code 0
	/// (a plain text field) takes the value from the order file; the other codes (1, 2: date and
	/// selection fields) keep the value they have in the program.
	/// </summary>
	internal enum TextFieldType
	{
		SingleLine = 0,
		SingleLineWithThreeDots = 1,
		MultiLine = 2
	}
}
