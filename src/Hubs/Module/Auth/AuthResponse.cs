/*
 * Data carried by an authentication reply: a success flag, an optional token, message and
 * connection ID, and a nested user with id, username and optional role.
 */
namespace TalvoDor.SmartGlyc.Hubs.Module.Auth
{
    public class AuthResponse
    {
        public bool Success { get; set; }
        public string? Token { get; set; }
        public string? Message { get; set; }
        public string? ConnectionID { get; set; }
        public UserDto? User { get; set; }
    }

    public class UserDto
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string? Role { get; set; }
    }
}
