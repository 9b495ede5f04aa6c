/*
 * Builds the web host with controllers, a SignalR hub at /mainHub, the auth module as a singleton,
 * and JWT bearer authentication checked against the Jwt section's issuer, audience and UTF-8 key.
 * It then opens the configuration database from Database:Path, gives the app logger to LogManager
 * and maps the routes.
 */
using System.Text;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;
using TalvoDor.SmartGlyc.BasicUtlis;
using TalvoDor.SmartGlyc.Hubs;
using TalvoDor.SmartGlyc.Hubs.Module.Auth;

var builder = WebApplication.CreateBuilder(args);

// The models' strings are not nullable-annotated: a missing one binds as null, not as a 400.
builder.Services.AddControllers(o => o.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true);
builder.Services.AddSignalR();
builder.Services.AddSingleton<IModule, AuthModule>();
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(options =>
{
    var jwt = builder.Configuration.GetSection("Jwt");
    options.TokenValidationParameters = new TokenValidationParameters
    {
        ValidIssuer = jwt["Issuer"],
        ValidAudience = jwt["Audience"],
        IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwt["Key"]!)),
    };
    // The hub's clients send the token in the query string.
    options.Events = new JwtBearerEvents
    {
        OnMessageReceived = context =>
        {
            if (context.HttpContext.Request.Path.StartsWithSegments("/mainHub"))
            {
                context.Token = context.Request.Query["access_token"];
            }
            return Task.CompletedTask;
        }
    };
});
builder.Services.AddAuthorization();

var app = builder.Build();

// The database is opened before app.Run, so the connection is ready when the first request
// arrives.
TalvoDor.SmartGlyc.Database.SQLiteUtlis.ConfigDBConnection.Open(app.Configuration["Database:Path"]!);
LogManager.Logger = app.Logger;

// Authentication has to run before authorization; otherwise the user is still unauthenticated when
// policies are checked.
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.MapHub<MainHub>("/mainHub");

app.Run();

public partial class Program { }
