/*
 * Starts the program in an in-memory test host whose database path points at a fresh temporary
 * SQLite file, and gives tests ways to reach it. Hub builds a SignalR client for that host. Call
 * starts the client when needed and invokes the Auth module with a JSON request. SignIn chains
 * Register, an optional admin flag written straight into the database, and Login, and returns an
 * HttpClient carrying the token. Parallel runs are switched off and the "App" collection shares
 * one fixture, so every test sees the same database.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using TalvoDor.SmartGlyc.Database.SQLiteUtlis;
using TalvoDor.SmartGlyc.Hubs.Module.Auth;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalvoDor.SmartGlyc.Tests
{
    /// <summary>
    /// The program in an in-memory host over a temporary SQLite file, shared by every test.
    /// </summary>
    public class AppFixture : IDisposable
    {
        /// <summary>
        /// The "N" format gives the Guid as 32 hex digits without dashes, so each fixture gets its
        /// own file name.
        /// </summary>
        private readonly string _dbPath = Path.Combine(Path.GetTempPath(), $"smartglyc-{Guid.NewGuid():N}.db");

        public WebApplicationFactory<Program> Factory { get; }

        public AppFixture()
        {
            Factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b.UseSetting("Database:Path", _dbPath));
            // Creating one client makes the factory start the host here, so startup has run before
            // any test touches the database directly.
            Factory.CreateClient().Dispose();
        }

        public HubConnection Hub(string? token = null)
        {
            return new HubConnectionBuilder().WithUrl(new Uri(Factory.Server.BaseAddress, "mainHub"), o =>
            {
                o.HttpMessageHandlerFactory = _ => Factory.Server.CreateHandler();
                // The test server is reached through its in-process handler, not a socket, so the
                // client uses long polling, which runs over plain HTTP requests.
                o.Transports = Microsoft.AspNetCore.Http.Connections.HttpTransportType.LongPolling;
                // A null token leaves the connection anonymous.
                o.AccessTokenProvider = () => Task.FromResult(token);
            }).Build();
        }

        public async Task<AuthResponse> Call(HubConnection hub, string function, object request)
        {
            // Starting only a disconnected connection lets one hub serve several calls in a row.
            if (hub.State == HubConnectionState.Disconnected)
            {
                await hub.StartAsync();
            }
            return await hub.InvokeAsync<AuthResponse>("CallModuleFunction", "Auth", function, JsonConvert.SerializeObject(request));
        }

        /// <summary>
        /// Registers the account through the hub (admin rows are set in the database, as nothing
        /// in the program makes one) and returns a client signed in with its token.
        /// </summary>
        public async Task<HttpClient> SignIn(string username, bool admin = false, string birthDate = "1990-01-01")
        {
            await using var hub = Hub();
            // The Register result is not checked, so signing in an existing name again still
            // works: registration fails as taken, and the login below succeeds with the same
            // derived password.
            await Call(hub, "Register", new { UserName = username, Password = "pw-" + username, Name = username, BirthDate = birthDate, Email = "", IsDiabetic = "1" });
            if (admin)
            {
                ConfigDBConnection.Query<Models.Database.User>("UPDATE \"user\" SET is_admin = 1 WHERE username = ?", username);
            }
            // Login comes after the admin update, so the returned token carries the Admin role.
            var login = await Call(hub, "Login", new { Username = username, Password = "pw-" + username });
            var client = Factory.CreateClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", login.Token);
            return client;
        }

        public void Dispose()
        {
            Factory.Dispose();
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
