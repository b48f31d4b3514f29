namespace Common.Licensing
{
    /// <summary>
    /// The limits of the trial licence (LocalLicense): a standard single-seat install, one database user and
    /// one concurrent user.
    /// </summary>
    internal static class Product
    {
        /// <summary>Database users of the trial.</summary>
        public const int Standard = 1;

        /// <summary>Concurrent users of the trial.</summary>
        public const int General = 1;
    }
}
