/*
 * Distinguishes user sessions from every other kind of session.
 */
namespace ZALRIRO.Common.Utils.Models
{
    public enum SessionType
    {
        User,
        Other,
    }
}
