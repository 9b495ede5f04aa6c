/*
 * Holds a menu entry's four settable strings and has no logic of its own.
 */
namespace TalvoDor.SmartGlyc.Models.Menu;

/// <summary>
/// One menu entry.
/// </summary>
public class Item
{
    public string Guid { get; set; } = null!;

    public string Name { get; set; } = null!;

    public string Img { get; set; } = null!;

    public string Url { get; set; } = null!;
}
