/*
 * Kinds of account: internal, external, Exchange and AD.
 */
namespace ZALRIRO.Common.Utils.Models
{
    public enum AccountType
    {
        Internal,
        External,
        Exchange,
        AD,
    }
}
