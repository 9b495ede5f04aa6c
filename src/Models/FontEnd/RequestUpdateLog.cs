/*
 * Like RequestAddLog, but it adds the ID of the reading to change and uses Note in place of Notes.
 */
namespace TalvoDor.SmartGlyc.Models.FontEnd;

public class RequestUpdateLog
{
    public int ID { get; set; }

    public string Datetime { get; set; } = null!;

    public double Value { get; set; }

    public string Note { get; set; } = null!;

    public string Unit { get; set; } = null!;
}
