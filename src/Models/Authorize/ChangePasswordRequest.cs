/*
 * Carries a username and the new password for a change request.
 */
namespace TalvoDor.SmartGlyc.Models.Authorize
{
    public class ChangePasswordRequest
    {
        public string Username { get; set; } = null!;
        public string NewPassword { get; set; } = null!;
    }
}
