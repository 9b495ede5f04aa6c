/*
 * Drives the hub's Auth module and a user's own information endpoint on the shared fixture. Tests
 * register, log in, recover and change passwords, check the heartbeat and the messages for unknown
 * names, and post personal settings whose meal windows then decide how the report flags readings.
 * Each test uses its own "h2-" usernames, since every test class writes to one database.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR.Client;
using TalvoDor.SmartGlyc.Database.SQLiteUtlis;
using Xunit;

namespace TalvoDor.SmartGlyc.Tests
{
    /// <summary>
    /// The hub's Auth module and the user's own information.
    /// </summary>
    [Collection("App")]
    public class AuthTests
    {
        private readonly AppFixture _fixture;

        public AuthTests(AppFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Builds a registration with a fixed birth date of 1970-05-06, which ForgotPassword later
        /// matches against.
        /// </summary>
        private static object Registration(string username, string password = "pw") => new { UserName = username, Password = password, Name = username, BirthDate = "1970-05-06", Email = "", IsDiabetic = "1" };

        [Fact]
        public async Task RegisterThenLoginOpensMenu()
        {
            await using var hub = _fixture.Hub();
            var registered = await _fixture.Call(hub, "Register", Registration("h2-login"));
            Assert.True(registered.Success);
            // Register answers with the SignalR connection id of the caller.
            Assert.Equal(hub.ConnectionId, registered.ConnectionID);
            var row = ConfigDBConnection.Query<Models.Database.User>("SELECT * FROM \"user\" WHERE username = ?", "h2-login").Single();
            // The stored password is not the plain text that was sent.
            Assert.NotEqual("pw", row.Password);
            // A new account starts with mg/dL and US date format.
            Assert.Equal(("mg/dL", "US"), (row.ConfigUnit, row.DateFormat));

            var login = await _fixture.Call(hub, "Login", new { Username = "h2-login", Password = "pw" });
            Assert.True(login.Success);
            // A plain account logs in with the "User" role and the id of its database row.
            Assert.Equal((row.Id, "User"), (login.User!.Id, login.User.Role));
            var client = _fixture.Factory.CreateClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", login.Token);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("api/Menu")).StatusCode);

            // Four failing cases: a name already taken, a wrong password, an unknown name and an
            // empty password. Each must fail with a message.
            var taken = await _fixture.Call(hub, "Register", Registration("h2-login"));
            var wrong = await _fixture.Call(hub, "Login", new { Username = "h2-login", Password = "bad" });
            var unknown = await _fixture.Call(hub, "Login", new { Username = "h2-nobody", Password = "pw" });
            var empty = await _fixture.Call(hub, "Register", Registration("h2-empty", ""));
            Assert.All(new[] { taken, wrong, unknown, empty }, r => Assert.False(r.Success));
            Assert.All(new[] { taken, wrong, unknown, empty }, r => Assert.NotNull(r.Message));
            Assert.Null(wrong.Token);
        }

        [Fact]
        public async Task AdminRowsLogInAsAdmin()
        {
            // SignIn marks the row as admin before its own login; a second login on a new hub
            // confirms the role comes from the row.
            await _fixture.SignIn("h2-admin", admin: true);
            await using var hub = _fixture.Hub();
            var login = await _fixture.Call(hub, "Login", new { Username = "h2-admin", Password = "pw-h2-admin" });
            Assert.Equal("Admin", login.User!.Role);
        }

        [Fact]
        public async Task ForgotThenChangePassword()
        {
            await _fixture.SignIn("h2-forgot", birthDate: "1970-05-06");
            await _fixture.SignIn("h2-other");
            await using var anonymous = _fixture.Hub();
            // The birth date must match the stored text: "1970-5-6" names the same day without
            // zero padding, yet is refused.
            Assert.False((await _fixture.Call(anonymous, "ForgotPassword", new { Username = "h2-forgot", BirthDate = "1970-5-6" })).Success);
            var forgot = await _fixture.Call(anonymous, "ForgotPassword", new { Username = "h2-forgot", BirthDate = "1970-05-06" });
            Assert.True(forgot.Success);

            // The token from a successful ForgotPassword is enough to sign in a hub for
            // ChangePassword.
            await using var signedIn = _fixture.Hub(forgot.Token);
            Assert.False((await _fixture.Call(signedIn, "ChangePassword", new { Username = "h2-forgot", NewPassword = "" })).Success);
            Assert.True((await _fixture.Call(signedIn, "ChangePassword", new { Username = "h2-forgot", NewPassword = "new-pw" })).Success);
            Assert.True((await _fixture.Call(anonymous, "Login", new { Username = "h2-forgot", Password = "new-pw" })).Success);
            // After the change the old password no longer logs in.
            Assert.False((await _fixture.Call(anonymous, "Login", new { Username = "h2-forgot", Password = "pw-h2-forgot" })).Success);

            var other = await _fixture.Call(anonymous, "Login", new { Username = "h2-other", Password = "pw-h2-other" });
            await using var otherHub = _fixture.Hub(other.Token);
            // A hub signed in as another user cannot change this user's password, and an anonymous
            // hub cannot either.
            Assert.False((await _fixture.Call(otherHub, "ChangePassword", new { Username = "h2-forgot", NewPassword = "x" })).Success);
            Assert.False((await _fixture.Call(anonymous, "ChangePassword", new { Username = "h2-forgot", NewPassword = "x" })).Success);
        }

        [Fact]
        public async Task HeartbeatAndUnknownNames()
        {
            await using var hub = _fixture.Hub();
            // The handler is registered before StartAsync, so the response cannot arrive unheard;
            // TrySetResult ignores any later heartbeat.
            var beat = new TaskCompletionSource();
            hub.On("HeartbeatResponse", () => beat.TrySetResult());
            await hub.StartAsync();
            await hub.InvokeAsync("Heartbeat");
            // WaitAsync throws after ten seconds, so a missing response fails the test instead of
            // hanging it.
            await beat.Task.WaitAsync(TimeSpan.FromSeconds(10));
            // An unknown module or function is answered with a plain string message rather than an
            // AuthResponse.
            Assert.Equal("Module 'Nope' not found.", await hub.InvokeAsync<string>("CallModuleFunction", "Nope", "Login", "{}"));
            Assert.Equal("Function 'Nope' not found in Auth.", await hub.InvokeAsync<string>("CallModuleFunction", "Auth", "Nope", "{}"));
        }

        [Fact]
        public async Task InformationSetsReportWindows()
        {
            var client = await _fixture.SignIn("h2-info");
            // Every meal window here has limits of 70 to 100.
            object Slot(string start, string end) => new { StartTime = start, EndTime = end, LowerLimit = 70, UpperLimit = 100 };
            var information = new
            {
                Name = "Info", BirthDate = "1970-05-06", Email = "i@example.com", DiabetesType = "2", Case = "", Height = 170, Weight = 60, DailyMeasurements = 4, DailyExercise = 30,
                MealSettings = new
                {
                    BreakfastBefore = Slot("06:00", "07:00"), BreakfastAfter = Slot("07:01", "09:00"), LunchBefore = Slot("11:00", "12:00"), LunchAfter = Slot("12:01", "14:00"),
                    DinnerBefore = Slot("17:00", "18:00"), DinnerAfter = Slot("18:01", "20:00"), Bedtime = Slot("21:00", "23:00"),
                },
                BloodSugarSettings = new { LowerLimit = 60, UpperLimit = 180 },
            };
            Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("Information", information)).StatusCode);
            var row = ConfigDBConnection.Query<Models.Database.User>("SELECT * FROM \"user\" WHERE username = ?", "h2-info").Single();
            // DiabetesType is stored in IsDiabetic, and the overall upper limit of 180 becomes
            // OverRangeMaxLimit.
            Assert.Equal(("Info", "2", 180.0, "mg/dL"), (row.Name, row.IsDiabetic, row.OverRangeMaxLimit, row.ConfigUnit));

            // The format ends in a space, so a time can be appended directly.
            var today = DateTime.Today.ToString("yyyy-MM-dd ");
            // 06:30 falls in the breakfast-before window (06:00 to 07:00) and 120 is above 100, so
            // it is TooHigh. 08:00 falls in breakfast-after (07:01 to 09:00) and 90 is within 70
            // to 100, so it is Normal.
            await client.PostAsJsonAsync("ReportData/addLog", new { Datetime = today + "06:30", Value = 120, Notes = "", Unit = "mg/dL" });
            await client.PostAsJsonAsync("ReportData/addLog", new { Datetime = today + "08:00", Value = 90, Notes = "", Unit = "mg/dL" });
            // In "past" mode, one day covers today's readings; the dates are sent empty.
            var response = await client.PostAsJsonAsync("ReportData", new { QueryMode = "past", QueryDays = 1, StartDate = "", EndDate = "", Tags = new[] { "breakfast_beforce", "breakfast_after" } });
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var report = JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
            Assert.Equal("TooHigh", (string)report["breakfastBeforceData"]![0]!["status"]!);
            Assert.Equal("Normal", (string)report["breakfastAfterData"]![0]!["status"]!);
        }
    }
}
