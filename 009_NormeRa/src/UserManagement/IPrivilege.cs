namespace NormeRa.UserManagement
{
    /// <summary>
    /// Represents a singluare access right.
    /// </summary>
    public interface IPrivilege
    {
        /// <summary>
        /// Text shown to users; compare privileges by Key instead.
        /// </summary>
        string Display { get; }
        /// <summary>
        /// Name may differ from Key, which is the stable identifier.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Static key from source code that can be used for comparison
        /// </summary>
        string Key { get; }
    }
}
