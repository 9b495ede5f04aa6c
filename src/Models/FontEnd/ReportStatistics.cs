/*
 * Holds a report's summary figures; the counts are doubles, so a per-day count can hold a
 * fraction.
 */
namespace TalvoDor.SmartGlyc.Models.FontEnd;

public class ReportStatistics
{
    public double DetectionsCount { get; set; }

    public double DetectionsCountOfDay { get; set; }

    public double Average { get; set; }

    public double StandardDeviation { get; set; }

    public double A1C { get; set; }
}
