// Stand-in for Infralution.Licensing.WPF (licence server client and dialogs): the per-user day counter. This
// stand-in refuses like the rest: every period it counts is already used up, and it stores nothing.
using System;

namespace Infralution.Licensing.WPF
{
    public class RegistryEvaluationMonitor
    {
        public RegistryEvaluationMonitor(string key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
        }

        /// <summary>
        /// Days since the first use; always more than any trial or offline period allows.
        /// </summary>
        public int DaysInUse => int.MaxValue;

        /// <summary>
        /// Nothing is counted, so there is nothing to start again.
        /// </summary>
        public void Reset(bool resetExtension)
        {
        }
    }
}
