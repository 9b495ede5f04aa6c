/*
 * Carries language, date format, unit and a list of AverageDays integers as a settings change.
 */
namespace TalvoDor.SmartGlyc.Models.FontEnd;

public class RequestSystemConfig
{
    public string Language { get; set; } = null!;

    public string DateFormat { get; set; } = null!;

    public string Unit { get; set; } = null!;

    public List<int> AverageDays { get; set; } = null!;
}
