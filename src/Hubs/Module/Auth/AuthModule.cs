/*
 * Handles accounts called through the hub: registration, login, password recovery by birth date,
 * and password change. All methods read accounts with AccountSql and hash passwords with ASP.NET
 * Core Identity's PasswordHasher. They answer through Done or Fail, which echo the hub connection
 * id. Only Login and ForgotPassword issue a JWT, built from the "Jwt" configuration section.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using TalvoDor.SmartGlyc.Database.SQLiteUtlis;
using TalvoDor.SmartGlyc.Models.Authorize;
using TalvoDor.SmartGlyc.Models.Database;
using User = TalvoDor.SmartGlyc.Models.Authorize.User;

namespace TalvoDor.SmartGlyc.Hubs.Module.Auth
{
    /// <summary>
    /// Accounts and sign-in through the hub: register, login, forgotten and changed passwords.
    /// </summary>
    public class AuthModule : IModule
    {
        // A user row as the sign-in side sees it.
        private const string AccountSql = "SELECT id AS Id, username AS Username, password AS PasswordHash, CASE is_admin WHEN 1 THEN 'Admin' ELSE 'User' END AS Role FROM \"user\" WHERE username = ?";

        /// <summary>
        /// Supplies the "Jwt" section that CreateToken reads.
        /// </summary>
        private readonly IConfiguration _configuration;
        private readonly PasswordHasher<User> _hasher = new PasswordHasher<User>();

        public string ModuleName => "Auth";

        public AuthModule(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Registration returns no token, so the client must call Login afterwards to get one.
        /// </summary>
        public AuthResponse Register(HubCallerContext context, RegisterRequest request)
        {
            if (string.IsNullOrEmpty(request.UserName) || string.IsNullOrEmpty(request.Password))
            {
                return Fail(context, "Username and password are required.");
            }
            // Usernames must be unique. Any existing row with the same username rejects the
            // request.
            if (ConfigDBConnection.Query<User>(AccountSql, request.UserName).Any())
            {
                return Fail(context, "Username is already taken.");
            }
            // The new user starts with the unit and date format of the first system_config row.
            var SysConfig = ConfigDBConnection.Query<SystemConfig>("SELECT * FROM \"system_config\"").FirstOrDefault();
            var account = new User { Username = request.UserName };
            var row = new Models.Database.User
            {
                CreateAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                IsAdmin = false,
                Username = request.UserName,
                Password = _hasher.HashPassword(account, request.Password),
                Name = request.Name,
                BirthDate = request.BirthDate,
                Email = request.Email,
                Height = request.Height,
                Weight = request.Weight,
                IsDiabetic = request.IsDiabetic,
                ExerciseMinutes = request.ExerciseMinutes,
                MeasurementTimes = request.MeasurementTimes,
                ConfigUnit = SysConfig!.Unit,
                DateFormat = SysConfig.DateFormat,
            };
            ConfigDBConnection.Insert(row);
            // The response carries the row's Id as it stands after Insert.
            account.Id = row.Id;
            return Done(context, account, null);
        }

        public AuthResponse Login(HubCallerContext context, LoginRequest request)
        {
            var account = ConfigDBConnection.Query<User>(AccountSql, request.Username).FirstOrDefault();
            // An unknown username and a wrong password give the same message. Any result other
            // than Failed, including a rehash-needed result, counts as a success.
            if (account == null || _hasher.VerifyHashedPassword(account, account.PasswordHash, request.Password) == PasswordVerificationResult.Failed)
            {
                return Fail(context, "Wrong username or password.");
            }
            return Done(context, account, CreateToken(account));
        }

        public AuthResponse ForgotPassword(HubCallerContext context, ForgotPasswordRequest request)
        {
            // The birth date must equal the stored birth_date exactly, as a second condition on
            // the same account query.
            var account = ConfigDBConnection.Query<User>(AccountSql + " AND birth_date = ?", request.Username, request.BirthDate).FirstOrDefault();
            if (account == null)
            {
                return Fail(context, "Username and birth date do not match.");
            }
            return Done(context, account, CreateToken(account));
        }

        public AuthResponse ChangePassword(HubCallerContext context, ChangePasswordRequest request)
        {
            var account = ConfigDBConnection.Query<User>(AccountSql, request.Username).FirstOrDefault();
            // The caller's signed-in name on the hub connection must match the account being
            // changed. This check runs before the new password is looked at.
            if (account == null || context.User?.Identity?.Name != account.Username)
            {
                return Fail(context, "Not signed in as this account.");
            }
            if (string.IsNullOrEmpty(request.NewPassword))
            {
                return Fail(context, "Password is required.");
            }
            // The UPDATE runs through Query. Its empty result is ignored.
            ConfigDBConnection.Query<User>("UPDATE \"user\" SET password = ? WHERE id = ?", _hasher.HashPassword(account, request.NewPassword), account.Id);
            return Done(context, account, null);
        }

        // A JWT with the settings Program validates with.
        private string CreateToken(User account)
        {
            // Key, Issuer, Audience and ExpireMinutes are read from this section.
            var jwt = _configuration.GetSection("Jwt");
            return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, account.Username), new Claim(ClaimTypes.Role, account.Role) }),
                Issuer = jwt["Issuer"],
                Audience = jwt["Audience"],
                Expires = DateTime.UtcNow.AddMinutes(jwt.GetValue<double>("ExpireMinutes")),
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwt["Key"]!)), SecurityAlgorithms.HmacSha256),
            });
        }

        private static AuthResponse Done(HubCallerContext context, User account, string? token)
        {
            // Token is null on the Register and ChangePassword paths.
            return new AuthResponse { Success = true, Token = token, ConnectionID = context.ConnectionId, User = new UserDto { Id = account.Id, Username = account.Username, Role = account.Role } };
        }

        private static AuthResponse Fail(HubCallerContext context, string message)
        {
            return new AuthResponse { Success = false, Message = message, ConnectionID = context.ConnectionId };
        }
    }
}
