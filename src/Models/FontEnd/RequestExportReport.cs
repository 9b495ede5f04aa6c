/*
 * Carries the choices for exporting a report: language, upper and lower limits, a query mode with
 * either a day count or a start and end date, tags, two charts as strings, and the statistics and
 * distribution the sender already holds.
 */
namespace TalvoDor.SmartGlyc.Models.FontEnd;

public class RequestExportReport
{
    public string Language { get; set; } = null!;

    public double UpperLimit { get; set; }

    public double LowerLimit { get; set; }

    public string QueryMode { get; set; } = null!;

    public int QueryDays { get; set; }

    public string StartDate { get; set; } = null!;

    public string EndDate { get; set; } = null!;

    /// <summary>
    /// Being an array, it can carry any number of tags, or none.
    /// </summary>
    public string[] Tags { get; set; } = null!;

    public string StrendChart { get; set; } = null!;

    public string DistributionChart { get; set; } = null!;

    public ReportStatistics Statistics { get; set; } = null!;

    public ReportDistribution Distribution { get; set; } = null!;
}
