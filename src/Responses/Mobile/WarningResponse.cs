using TalvoDor.SmartGlyc.Models.FontEnd;

namespace TalvoDor.SmartGlyc.Responses.Mobile
{
    /// <summary>
    /// What a patient's meter should warn about. Times are Unix milliseconds, values in the system unit.
    /// </summary>
    public class WarningResponse : MobileResponse
    {
        public string? PatientId { get; set; }
        public Thresholds? Thresholds { get; set; }
        /// <summary>
        /// Readings of the last day in no meal slot and outside the over-range limits.
        /// </summary>
        public List<ReportDataDTO>? FreeType { get; set; }
        public List<ConnectionDown>? ConnectionDown { get; set; }
        /// <summary>
        /// Null while readings are current.
        /// </summary>
        public ConnectionDownPrognosis? ConnectionDownRecovery { get; set; }
    }

    /// <summary>
    /// The patient's over-range limits and meal slots.
    /// </summary>
    public class Thresholds
    {
        public RequestInformationBloodSugarSettings BloodSugarSettings { get; set; } = null!;
        public RequestInformationMealSettings MealSettings { get; set; } = null!;
    }

    /// <summary>
    /// A pause between two consecutive readings.
    /// </summary>
    public class ConnectionDown
    {
        public long StartTimestamp { get; set; }
        public long EndTimestamp { get; set; }
    }

    /// <summary>
    /// Since when no reading arrived, and for how many minutes.
    /// </summary>
    public class ConnectionDownPrognosis
    {
        public long DownSinceTimestamp { get; set; }
        public long Minutes { get; set; }
    }
}
