using TalvoDor.SmartGlyc.Models.Database;

namespace TalvoDor.SmartGlyc.Requests
{
    /// <summary>
    /// Readings sent together by a meter.
    /// </summary>
    public class BulkMeterDataRequest
    {
        public List<PatientsMeterData> BulkData { get; set; } = new();
    }
}
