/*
 * Holds one reading as sent outward: its id, date and time as text, numeric value, unit and flag.
 */
namespace TalvoDor.SmartGlyc.Models.FontEnd;

public class MeterDataDTO
{
    public int ID { get; set; }

    public string Datetime { get; set; } = null!;

    /// <summary>
    /// This is a number here, while MeterData keeps Value as a string and parses it through
    /// Glucose.
    /// </summary>
    public double Value { get; set; }

    public string Unit { get; set; } = null!;

    public string Flag { get; set; } = null!;
}
