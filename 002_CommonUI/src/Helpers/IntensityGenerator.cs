/*
 * Keeps a current channel intensity across calls and returns it as two uppercase hex digits. Index
 * 0 gives FF, each multiple of 7 advances an IntensityValueWalker (first 128, hex 80), and any
 * other index repeats the last value.
 */
namespace Common.UI.Helpers
{
    public class IntensityGenerator
    {
        private IntensityValueWalker walker;

        private int current;

        public string NextIntensity(int index)
        {
            if (index == 0)
            {
                current = 255;
            }
            else if (index % 7 == 0)
            {
                if (walker == null)
                {
                    walker = new IntensityValueWalker();
                }
                else
                {
                    walker.MoveNext();
                }
                current = walker.Current.Value;
            }
            string ret = current.ToString("X");
            if (ret.Length == 1)
            {
                ret = "0" + ret;
            }
            return ret;
        }
    }
}
