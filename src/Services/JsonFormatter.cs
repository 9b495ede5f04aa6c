using TalvoDor.SmartGlyc.Models.Database;

namespace TalvoDor.SmartGlyc.Services
{
    /// <summary>
    /// The span and source of a list of readings in time order.
    /// </summary>
    public static class JsonFormatter
    {
        public record Input(long StartTimestamp, long EndTimestamp, string PatientId, string? DeviceId);

        public static Input Format(List<PatientsMeterData> data) => new(data.First().ReadingTimestamp, data.Last().ReadingTimestamp, data.First().PatientId!, data.First().DeviceId);
    }
}
