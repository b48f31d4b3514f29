/*
 * A minimal sink that collects error messages one string at a time.
 */
namespace NormeRa.PelviVan
{

    public interface IErrorContainer
    {
        void AddError(string error);
    }

}
