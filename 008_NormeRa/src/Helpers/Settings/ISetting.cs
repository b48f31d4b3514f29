namespace NormeRa.Helpers.Settings
{
	/// <summary>
	/// One editable setting of a settings page. Views bind Value; SettingTemplateSelector picks an
	/// editable or a read-only template by CanEdit.
	/// </summary>
	public interface ISetting
	{
		object Value { get; set; }

		bool CanEdit { get; }

		/// <summary>
		/// Reads the stored value into Value.
		/// </summary>
		void Load();

		/// <summary>
		/// Writes Value back to the store (the caller saves the data context).
		/// </summary>
		void Save();
	}
}
