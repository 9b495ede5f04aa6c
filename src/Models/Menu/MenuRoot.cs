/*
 * The root of a menu, holding a single list of Group objects that stays null until it is set.
 */
namespace TalvoDor.SmartGlyc.Models.Menu;

public class MenuRoot
{
    public List<Group> Menu { get; set; } = null!;
}
