/*
 * Prints a file given as bytes and a name, reporting any failure through the error out parameter.
 */
namespace Common.Utils
{
    public interface IPrinterService
    {
        void Print(out string error, byte[] file, string filename);
    }
}
