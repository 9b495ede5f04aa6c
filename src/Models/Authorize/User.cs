/*
 * Holds a login identity with a password hash; Role starts as "User" unless a caller sets another.
 */
namespace TalvoDor.SmartGlyc.Models.Authorize
{
    public class User
    {
        public int Id { get; set; }
        public string Username { get; set; } = null!;
        public string PasswordHash { get; set; } = null!;
        public string Role { get; set; } = "User";
    }
}
