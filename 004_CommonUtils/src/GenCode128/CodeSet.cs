using System.Text;

namespace Common.Utils.GenCode128
{
    /// <summary>
    /// Encoding systems
    /// </summary>
    public enum CodeSet
    {
        /// <summary>
        /// Code 128 character sets.
        /// </summary>
        CodeA,
        CodeB
    }
}
