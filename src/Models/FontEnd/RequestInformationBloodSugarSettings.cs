/*
 * Carries a lower and an upper limit for blood sugar settings.
 */
namespace TalvoDor.SmartGlyc.Models.FontEnd;

public class RequestInformationBloodSugarSettings
{
    public double LowerLimit { get; set; }

    public double UpperLimit { get; set; }
}
