namespace Common.UI.Helpers
{
    /// <summary>
    /// Event argument factory. Using this class allows for implicit generic
    /// arguments without the need to explicity supply type parameters.
    /// </summary>
    public static class EventArgsFactory
    {
        /// <summary>
        /// The type argument is inferred from the argument, e.g. Create(5) gives
        /// EventArgs&lt;int&gt;.
        /// </summary>
        public static EventArgs<TParameter> Create<TParameter>(TParameter parameter)
        {
            return new EventArgs<TParameter>(parameter);
        }

    }
}
