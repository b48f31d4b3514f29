/*
 * Deletes a file and returns whether File.Delete finished without throwing; a missing file returns
 * true, since File.Delete does not throw for it.
 */
using System.IO;

namespace Common.Utils.Misc
{
    public static class FileHelper
    {
        public static bool TryDelete(string file)
        {
            try
            {
                File.Delete(file);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
