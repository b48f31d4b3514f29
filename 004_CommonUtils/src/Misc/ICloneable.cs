/*
 * A generic copy contract whose Clone returns a typed T rather than object.
 */
namespace Common.Utils.Misc
{
    public interface ICloneable<T>
    {
        T Clone();
    }
}
