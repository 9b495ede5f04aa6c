/*
 * Carries seven meal-time windows, from breakfast before through bedtime, each with its own start
 * and end time and its own lower and upper limits.
 */
namespace TalvoDor.SmartGlyc.Models.FontEnd;

public class RequestInformationMealSettings
{
    public RequestInformationMealSettingsBody BreakfastBefore { get; set; } = null!;

    public RequestInformationMealSettingsBody BreakfastAfter { get; set; } = null!;

    public RequestInformationMealSettingsBody LunchBefore { get; set; } = null!;

    public RequestInformationMealSettingsBody LunchAfter { get; set; } = null!;

    public RequestInformationMealSettingsBody DinnerBefore { get; set; } = null!;

    public RequestInformationMealSettingsBody DinnerAfter { get; set; } = null!;

    public RequestInformationMealSettingsBody Bedtime { get; set; } = null!;
}

/// <summary>
/// All seven slots share this one shape; the times stay as text, so whatever reads them has to
/// parse and check them.
/// </summary>
public class RequestInformationMealSettingsBody
{
    public string StartTime { get; set; } = null!;

    public string EndTime { get; set; } = null!;

    public double LowerLimit { get; set; }

    public double UpperLimit { get; set; }
}
