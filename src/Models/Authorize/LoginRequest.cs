/*
 * Carries the username and password sent to log in.
 */
namespace TalvoDor.SmartGlyc.Models.Authorize
{
    public class LoginRequest
    {
        public string Username { get; set; } = null!;
        public string Password { get; set; } = null!;
    }
}
