/*
 * Yields successive "#FF"-prefixed hex colors: each call formats the index's channel pattern with
 * its intensity, e.g. index 0 gives #FFFF0000.
 */
using System;

namespace Common.UI.Helpers
{
    public class ColorGenerator
    {
        private IntensityGenerator intensityGenerator = new IntensityGenerator();

        private int index;

        public string NextColor()
        {
            string ret = "#FF" + String.Format(PatternGenerator.NextPattern(index), intensityGenerator.NextIntensity(index));
            index++;
            return ret;
        }

    }
}
