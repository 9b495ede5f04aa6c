/*
 * Set PatientId and the millisecond span first, because GetData reads them. It fills both lists in
 * one call, replacing any earlier contents.
 */
using TalvoDor.SmartGlyc.Models.Database;
using TalvoDor.SmartGlyc.Models.FontEnd;

namespace TalvoDor.SmartGlyc.Services
{
    /// <summary>
    /// A patient's readings of a span and their results, read by GetData.
    /// </summary>
    public class PatientsWebData
    {
        public string? PatientId { get; set; }
        public long StartTimestamp { get; set; }
        public long EndTimestamp { get; set; }
        public List<PatientsMeterData> PatientMeterData { get; private set; } = new();
        public List<ReportDataDTO> PatientMeterResults { get; private set; } = new();

        public void GetData()
        {
            var database = new DataBaseHandler();
            PatientMeterData = database.PatientsMeterData_GetData(PatientId!, StartTimestamp, EndTimestamp);
            // The results call loads the same readings again through its own query, so the two
            // lists come from separate database reads.
            PatientMeterResults = database.PatientsMeterResults_GetData(PatientId!, StartTimestamp, EndTimestamp);
        }
    }
}
