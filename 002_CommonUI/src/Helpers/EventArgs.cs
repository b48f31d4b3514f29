using System;

namespace Common.UI.Helpers
{
    /// <summary>
    /// Event arguments carrying one typed value, which cannot change after construction.
    /// </summary>
    public class EventArgs<TParameter> : EventArgs
    {
        // For use with a TypedEvent
        public EventArgs(TParameter parameter)
        {
            Parameter = parameter;
        }

        /// <summary>
        /// Gets value of Parameter
        /// </summary>
        /// <value>
        /// Object of tParam
        /// </value>
        public TParameter Parameter
        {
            get;
        }
    }
}
