using TalvoDor.SmartGlyc.Models.Database;
using TalvoDor.SmartGlyc.Models.FontEnd;

namespace TalvoDor.SmartGlyc.Responses.Mobile
{
    /// <summary>
    /// A patient's readings of a span and their results against the patient's meal slots.
    /// </summary>
    public class MeterDataResponse : MobileResponse
    {
        public List<PatientsMeterData>? Data { get; set; }
        public List<ReportDataDTO>? PatientResults { get; set; }
    }
}
