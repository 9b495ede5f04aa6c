/*
 * A named menu group with a Guid string and a list of Item entries.
 */
namespace TalvoDor.SmartGlyc.Models.Menu;

public class Group
{
    public string Guid { get; set; } = null!;

    public string Name { get; set; } = null!;

    public List<Item> Items { get; set; } = null!;
}
