/*
 * Carries a name, user name and password for adding a doctor account.
 */
namespace TalvoDor.SmartGlyc.Models.FontEnd;

public class RequestAddDoctor
{
    public string Name { get; set; } = null!;

    public string UserName { get; set; } = null!;

    public string Password { get; set; } = null!;
}
