namespace TalvoDor.SmartGlyc
{
    /// <summary>
    /// Limits of the mobile (meter-side) API.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The longest span one request may read: 14 days, in minutes.
        /// </summary>
        public const int MAX_SUPPORTED_MINUTES_DIFF = 14 * 24 * 60;

        /// <summary>
        /// Readings older than this many days are deleted.
        /// </summary>
        public const int LOGS_RETENTION_DAYS = 365;

        /// <summary>
        /// A pause between readings longer than this many minutes counts as the connection down.
        /// </summary>
        public const int CONNECTION_DOWN_MINUTES = 30;
    }
}
