/*
 * Carries a new reading; unlike RequestUpdateLog it has no ID, and it names its text Notes rather
 * than Note.
 */
namespace TalvoDor.SmartGlyc.Models.FontEnd;

public class RequestAddLog
{
    public string Datetime { get; set; } = null!;

    public double Value { get; set; }

    public string Notes { get; set; } = null!;

    public string Unit { get; set; } = null!;
}
