/*
 * Covers the menu, a user's readings and report, and a doctor's patients and their readings, over
 * HTTP on the shared fixture. Each test first sets _client through SignIn, and the Get and Is
 * helpers then act as whichever account signed in last. Information builds the personal-data
 * payload used by both /Information and the patient endpoints, with limits in mg/dL. Tests that
 * switch the system unit to mmol/L restore it in finally, because other tests expect mg/dL.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using TalvoDor.SmartGlyc.Database.SQLiteUtlis;
using TalvoDor.SmartGlyc.Models.Database;
using Xunit;
using static System.Net.HttpStatusCode;

namespace TalvoDor.SmartGlyc.Tests
{
    // Menu, the user's report and readings, the doctor's patients and their readings.
    [Collection("App")]
    public class CoreTests
    {
        private readonly AppFixture _fixture;
        /// <summary>
        /// Assigned at the start of each test before any helper uses it.
        /// </summary>
        private HttpClient _client = null!;

        public CoreTests(AppFixture fixture) => _fixture = fixture;

        private static object Slot(string start, string end, double low, double high) => new { StartTime = start, EndTime = end, LowerLimit = low, UpperLimit = high };

        // Personal data with meal windows and limits in mg/dL (RequestInformation).
        private static object Information(string name, double weight = 60) => new
        {
            Name = name, BirthDate = "1980-02-03", Email = "x@example.com", DiabetesType = "1", Case = "c1",
            Height = 170, Weight = weight, DailyMeasurements = 4, DailyExercise = 30,
            MealSettings = new
            {
                BreakfastBefore = Slot("06:00", "08:00", 70, 100), BreakfastAfter = Slot("08:01", "10:00", 70, 140),
                LunchBefore = Slot("11:00", "12:00", 70, 100), LunchAfter = Slot("12:01", "14:00", 70, 140),
                DinnerBefore = Slot("17:00", "18:00", 70, 100), DinnerAfter = Slot("18:01", "20:00", 70, 140),
                Bedtime = Slot("22:00", "06:00", 70, 120),
            },
            BloodSugarSettings = new { LowerLimit = 60, UpperLimit = 180 },
        };

        /// <summary>
        /// The status is asserted first, so an error response fails as a wrong status rather than a
        /// JSON parse error.
        /// </summary>
        private static async Task<JsonNode> Json(HttpResponseMessage response)
        {
            Assert.Equal(OK, response.StatusCode);
            return JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
        }

        private async Task<JsonNode> Get(string url) => await Json(await _client.GetAsync(url));

        /// <summary>
        /// Sends any HTTP method; a null body sends no content at all, instead of a JSON null.
        /// </summary>
        private async Task Is(HttpStatusCode status, string method, string url, object? body = null) =>
            Assert.Equal(status, (await _client.SendAsync(new HttpRequestMessage(new HttpMethod(method), url) { Content = body == null ? null : JsonContent.Create(body) })).StatusCode);

        private static IEnumerable<string> Names(JsonNode list) => list.AsArray().Select(p => (string)p!["name"]!);

        /// <summary>
        /// For example, At(0, "07:00") gives today's date as "yyyy-MM-dd" followed by " 07:00".
        /// </summary>
        private static string At(int daysAgo, string time) => DateTime.Today.AddDays(-daysAgo).ToString("yyyy-MM-dd ") + time;

        [Fact]
        public async Task MenuDependsOnAdmin()
        {
            _client = await _fixture.SignIn("h6-menu-user");
            // A plain user and an admin get different menu entries, compared here in order by
            // guid.
            Assert.Equal(new[] { "A1", "B1", "C1", "D1", "F1" }, (await Get("api/Menu")).AsArray().Select(i => (string)i!["guid"]!));
            _client = await _fixture.SignIn("h6-menu-admin", admin: true);
            Assert.Equal(new[] { "A1", "E1", "G1", "F1" }, (await Get("api/Menu")).AsArray().Select(i => (string)i!["guid"]!));
        }

        [Fact]
        public async Task UserLogsAreAddedUpdatedAndDeleted()
        {
            _client = await _fixture.SignIn("h6-logs");
            var userId = ConfigDBConnection.Query<User>("SELECT * FROM \"user\" WHERE username = ?", "h6-logs").Single().Id;
            // Re-queried on each call, so every assertion sees the current rows.
            List<MeterData> Readings() => ConfigDBConnection.Query<MeterData>("SELECT * FROM meter_data WHERE \"user\" = ?", userId);

            // Duplicates are judged to the minute: 07:30:45 clashes with 07:30:00 and gets 409.
            await Is(OK, "POST", "ReportData/addLog", new { Datetime = "2024-05-06 07:30:00", Value = 110, Notes = "n", Unit = "mg/dL" });
            // Same minute, other seconds: refused, nothing added.
            await Is(Conflict, "POST", "ReportData/addLog", new { Datetime = "2024-05-06 07:30:45", Value = 120, Notes = "n", Unit = "mg/dL" });
            var reading = Assert.Single(Readings());
            Assert.Equal(("110", 7, 30), (reading.Value, reading.Houre, reading.Minute));

            // An update can move the date and change the unit; 6.5 is stored as the text "6.5".
            await Is(OK, "PUT", "ReportData/updateLog", new { ID = reading.Id, Datetime = "2024-05-07 08:15", Value = 6.5, Note = "m", Unit = "mmol/L" });
            reading = Assert.Single(Readings());
            Assert.Equal(("6.5", "mmol/L", "m", 7, 8, 15), (reading.Value, reading.Unit, reading.Note, reading.Day, reading.Houre, reading.Minute));

            await Is(OK, "DELETE", $"ReportData/deleteLog?id={reading.Id}");
            Assert.Empty(Readings());
        }

        [Fact]
        public async Task ReportSortsFlagsAndSumsUpReadings()
        {
            _client = await _fixture.SignIn("h6-report");
            await Is(OK, "POST", "Information", Information("h6-report"));
            // Today's readings are 07:00 (breakfast-before, 06:00 to 08:00), 11:30 (lunch-before),
            // 15:00 (no slot), 09:00 (breakfast-after), and 23:30 (night, 22:00 to 06:00). One
            // more is ten days old, at 07:00.
            foreach (var (when, value, unit) in new[] { (At(0, "07:00"), 150.0, "mg/dL"), (At(0, "11:30"), 5.0, "mmol/L"), (At(0, "15:00"), 50, "mg/dL"), (At(0, "09:00"), 120, "mg/dL"), (At(0, "23:30"), 100, "mg/dL"), (At(10, "07:00"), 100, "mg/dL") })
            {
                await Is(OK, "POST", "ReportData/addLog", new { Datetime = when, Value = value, Unit = unit });
            }
            // 15:00 lies in no slot, so it is NoFlag; 09:00 and 23:30 lie in slots whose tags are not
            // asked for, so they are left out. Readings without notes and "past" without dates are
            // what a client sends.
            string[] tags = { "breakfast_beforce", "lunch_beforce", "no_flag" };
            var past = await Json(await _client.PostAsJsonAsync("ReportData", new { QueryMode = "past", QueryDays = 3, Tags = tags }));
            string Row(JsonNode report, string slot) => string.Join(" ", report[slot]!.AsArray().Select(r => $"{r!["value"]} {r["status"]} {r["settings"]}"));
            // 5.0 mmol/L shows as 90 mg/dL, within 70 to 100, so it is Normal. 50 lies in no slot
            // and is judged against the overall 60 to 180, so it is TooLow. "settings" reports the
            // limits each reading was judged by.
            Assert.Equal(("150 TooHigh 70~100", "90 Normal 70~100", "50 TooLow 60~180", "", ""), (Row(past, "breakfastBeforceData"), Row(past, "lunchBeforceData"), Row(past, "noFlagData"), Row(past, "breakfastAfterData"), Row(past, "sleepBeforceData")));
            // The three selected readings 150, 90 and 50 average 96.7, shown as 97. Dividing the
            // squared deviations by n gives √((53.3² + 6.7² + 46.7²) / 3) ≈ 41.1.
            Assert.Equal("""{"detectionsCount":3,"detectionsCountOfDay":3,"average":97,"standardDeviation":41.1,"a1C":5}""", past["statistics"]!.ToJsonString());
            // One reading is high, one low and one normal, so each takes 33.33 percent.
            Assert.Equal("""{"hight":33.33,"low":33.33,"normal":33.33}""", past["distribution"]!.ToJsonString());
            // The chart limits are the overall 60 and 180 from BloodSugarSettings.
            Assert.Equal(("""{"hight":180,"low":60}""", "mg/dL"), (past["chartLimits"]!.ToJsonString(), (string)past["unit"]!));

            // From twelve to eight days ago, only the ten-day-old 07:00 reading of 100 falls
            // inside, and it is Normal against 70 to 100.
            var range = await Json(await _client.PostAsJsonAsync("ReportData", new { QueryMode = "range", StartDate = At(12, "00:00"), EndDate = At(8, "00:00"), Tags = tags }));
            Assert.Equal("Normal", (string)Assert.Single(range["breakfastBeforceData"]!.AsArray())!["status"]!);
            Assert.Equal(1, (int)range["statistics"]!["detectionsCount"]!);

            // The night slot runs across midnight; limits kept in mg/dL are judged in the system unit.
            ConfigDBConnection.Query<SystemConfig>("UPDATE system_config SET unit = 'mmol/L'");
            try
            {
                var night = await Json(await _client.PostAsJsonAsync("ReportData", new { QueryMode = "past", QueryDays = 3, Tags = new[] { "sleep" } }));
                // 23:30 falls in the night window. 100 mg/dL shows as 5.6 mmol/L (100 / 18), and
                // the bedtime limits of 70 and 120 as 3.9 and 6.7.
                Assert.Equal("5.6 Normal 3.9~6.7", Row(night, "sleepBeforceData"));
            }
            finally
            {
                // Restores mg/dL for the other tests on the shared database.
                ConfigDBConnection.Query<SystemConfig>("UPDATE system_config SET unit = 'mg/dL'");
            }
        }

        [Fact]
        public async Task DoctorKeepsPatients()
        {
            _client = await _fixture.SignIn("h6-doctor", admin: true);
            await Is(OK, "POST", "PatientsData/add_patients_data", Information("h6-pat-a"));
            await Is(OK, "POST", "PatientsData/add_patients_data", Information("h6-pat-b"));
            // Adding a second patient with a name already in use is refused with 404.
            await Is(NotFound, "POST", "PatientsData/add_patients_data", Information("h6-pat-a"));

            var all = (await Get("PatientsData/all")).AsArray();
            Assert.Equal(new[] { "h6-pat-a", "h6-pat-b" }, Names(all));
            // The stored birth date 1980-02-03 comes back as 02-03-1980.
            Assert.Equal("02-03-1980", (string)all[0]!["birthDate"]!);
            var id = (int)all[0]!["id"]!;
            Assert.Contains("h6-pat-b", Names(await Get("PatientsData/patients_data")));

            // Update keeping the name, then a rename onto another patient's name is refused.
            await Is(OK, "POST", $"PatientsData/patients_data?id={id}", Information("h6-pat-a", weight: 72));
            // Renaming onto another patient's name is refused.
            await Is(NotFound, "POST", $"PatientsData/patients_data?id={id}", Information("h6-pat-b"));
            var patient = await Get($"PatientsData/patients_data?id={id}");
            Assert.Equal((72, 100), ((double)patient["weight"]!, (double)patient["breakfastBeforeMaxLimit"]!));

            // Limits kept in mg/dL are shown in the system unit.
            ConfigDBConnection.Query<SystemConfig>("UPDATE system_config SET unit = 'mmol/L'");
            try
            {
                patient = await Get($"PatientsData/patients_data?id={id}");
                // Limits stored in mg/dL are converted for display: 100 / 18 ≈ 5.6, and the
                // overall minimum 60 / 18 ≈ 3.3.
                Assert.Equal((5.6, 3.3), ((double)patient["breakfastBeforeMaxLimit"]!, (double)patient["overRangeMinLimit"]!));
            }
            finally
            {
                ConfigDBConnection.Query<SystemConfig>("UPDATE system_config SET unit = 'mg/dL'");
            }

            // Gives the patient a reading, so the delete below can be shown to remove it too.
            await Is(OK, "POST", $"PatientsData/addLog?id={id}", new { Datetime = At(0, "07:00"), Value = 99, Notes = "", Unit = "mg/dL" });

            // Another doctor neither sees nor deletes them.
            var doctor = _client;
            _client = await _fixture.SignIn("h6-doctor-other", admin: true);
            // To another doctor the patient does not exist: reading it and deleting it both give
            // 404, and the list is empty.
            await Is(NotFound, "GET", $"PatientsData/patients_data?id={id}");
            Assert.Empty((await Get("PatientsData/patients_data")).AsArray());
            await Is(NotFound, "DELETE", $"PatientsData/patients?id={id}");
            _client = doctor;

            await Is(OK, "DELETE", $"PatientsData/patients?id={id}");
            // Deleting a patient also removes that patient's readings.
            Assert.Empty(ConfigDBConnection.Query<PatientsMeterData>("SELECT * FROM patients_meter_data WHERE patient = ?", id));
            Assert.Equal(new[] { "h6-pat-b" }, Names(await Get("PatientsData/all")));
        }

        [Fact]
        public async Task PatientLogsAreAddedUpdatedAndDeleted()
        {
            _client = await _fixture.SignIn("h6-doctor-logs", admin: true);
            await Is(OK, "POST", "PatientsData/add_patients_data", Information("h6-pat-logs"));
            var id = ConfigDBConnection.Query<Patients>("SELECT * FROM patients WHERE name = ?", "h6-pat-logs").Single().Id;
            List<PatientsMeterData> Readings() => ConfigDBConnection.Query<PatientsMeterData>("SELECT * FROM patients_meter_data WHERE patient = ?", id);

            await Is(OK, "POST", $"PatientsData/addLog?id={id}", new { Datetime = "2024-05-06 07:30", Value = 110, Notes = "n", Unit = "mg/dL" });
            // As with the user's own readings, a second reading in the same minute conflicts.
            await Is(Conflict, "POST", $"PatientsData/addLog?id={id}", new { Datetime = "2024-05-06 07:30:10", Value = 120, Notes = "n", Unit = "mg/dL" });
            var reading = Assert.Single(Readings());

            await Is(OK, "PUT", $"PatientsData/updateLog?id={id}", new { ID = reading.Id, Datetime = "2024-05-06 21:05", Value = 130, Note = "m", Unit = "mg/dL" });
            reading = Assert.Single(Readings());
            Assert.Equal(("130", "m", 21, 5), (reading.Value, reading.Note, reading.Houre, reading.Minute));

            // deleteLog takes the id of the reading, not of the patient.
            await Is(OK, "DELETE", $"PatientsData/deleteLog?id={reading.Id}");
            Assert.Empty(Readings());
        }
    }
}
