/*
 * Pairs an upper bound, Hight, with a lower bound, Low, for a report chart.
 */
namespace TalvoDor.SmartGlyc.Models.FontEnd;

public class ReportChartLimits
{
    public double Hight { get; set; }

    public double Low { get; set; }
}
