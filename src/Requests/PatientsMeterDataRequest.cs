namespace TalvoDor.SmartGlyc.Requests
{
    /// <summary>
    /// A patient's readings (and the device that sent them) over a span of Unix milliseconds.
    /// </summary>
    public class PatientsMeterDataRequest
    {
        public string? PatientID { get; set; }
        public string? DeviceID { get; set; }
        public long StartTimestamp { get; set; }
        public long EndTimestamp { get; set; }
    }
}
