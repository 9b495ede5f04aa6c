/*
 * Bundles a report's readings, split into eight lists by meal slot or by none, with its
 * statistics, distribution, chart limits and one unit.
 */
namespace TalvoDor.SmartGlyc.Models.FontEnd;

public class ReportDTO
{
    /// <summary>
    /// Every list starts out null, so whatever builds the report has to set each one.
    /// </summary>
    public List<ReportDataDTO> BreakfastBeforceData { get; set; } = null!;

    public List<ReportDataDTO> BreakfastAfterData { get; set; } = null!;

    public List<ReportDataDTO> LunchBeforceData { get; set; } = null!;

    public List<ReportDataDTO> LunchAfterData { get; set; } = null!;

    public List<ReportDataDTO> DinnerBeforceData { get; set; } = null!;

    public List<ReportDataDTO> DinnerAfterData { get; set; } = null!;

    public List<ReportDataDTO> SleepBeforceData { get; set; } = null!;

    public List<ReportDataDTO> NoFlagData { get; set; } = null!;

    public ReportStatistics Statistics { get; set; } = null!;

    public ReportDistribution Distribution { get; set; } = null!;

    public ReportChartLimits ChartLimits { get; set; } = null!;

    /// <summary>
    /// There is one unit for the whole report, while each ReportDataDTO also carries its own.
    /// </summary>
    public string Unit { get; set; } = null!;
}
