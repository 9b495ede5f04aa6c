/*
 * Holds three doubles, Hight, Low and Normal, for a report's distribution section.
 */
namespace TalvoDor.SmartGlyc.Models.FontEnd;

public class ReportDistribution
{
    public double Hight { get; set; }

    public double Low { get; set; }

    public double Normal { get; set; }
}
