/*
 * Carries a username and birth date string for password recovery.
 */
namespace TalvoDor.SmartGlyc.Models.Authorize
{
    public class ForgotPasswordRequest
    {
        public string Username { get; set; } = null!;
        public string BirthDate { get; set; } = null!;
    }
}
