/*
 * Repeats the fields of MeterDataDTO and adds a status, a settings string and a note for one
 * reading in a report.
 */
namespace TalvoDor.SmartGlyc.Models.FontEnd;

public class ReportDataDTO
{
    public int ID { get; set; }

    public string Datetime { get; set; } = null!;

    public double Value { get; set; }

    public string Unit { get; set; } = null!;

    public string Flag { get; set; } = null!;

    public string Status { get; set; } = null!;

    public string Settings { get; set; } = null!;

    public string Note { get; set; } = null!;
}
