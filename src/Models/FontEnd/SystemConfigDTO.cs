/*
 * Returns the same settings as RequestSystemConfig, with Id, user and a Version string added.
 */
namespace TalvoDor.SmartGlyc.Models.FontEnd;

public class SystemConfigDTO
{
    public int Id { get; set; }

    public int user { get; set; }

    public string Language { get; set; } = null!;

    public string DateFormat { get; set; } = null!;

    public string Unit { get; set; } = null!;

    public List<int> AverageDays { get; set; } = null!;

    public string Version { get; set; } = null!;
}
