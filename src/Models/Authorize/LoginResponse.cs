/*
 * Returns a token together with the DateTime at which it expires.
 */
using System;

namespace TalvoDor.SmartGlyc.Models.Authorize
{
    public class LoginResponse
    {
        public string Token { get; set; } = null!;
        public DateTime ExpiresAt { get; set; }
    }
}
