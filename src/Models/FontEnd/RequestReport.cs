namespace TalvoDor.SmartGlyc.Models.FontEnd;

/// <summary>
/// Report query: "past" with QueryDays, or a StartDate/EndDate range, and the tags to include.
/// </summary>
public class RequestReport
{
    public string QueryMode { get; set; } = null!;

    public int QueryDays { get; set; }

    public string StartDate { get; set; } = null!;

    public string EndDate { get; set; } = null!;

    public string[] Tags { get; set; } = null!;
}
