/*
 * Lets a value report whether it holds its default and return to it.
 */
namespace Common.Utils
{
    public interface IValueWithDefault
    {
        bool IsDefault { get; }

        void ResetToDefault();
    }
}
