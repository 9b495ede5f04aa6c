/*
 * Tests the printable export at PatientsData/ByDateRange/{id}/{mode}/{days}/{start}/{end}/{tags}.
 * Patients and readings are inserted straight into the database, the export is requested over
 * HTTP, and the PDF's text is read back with PdfPig, with white space stripped so that wrapped
 * cells still match. The checks cover which readings appear and how they are flagged, the footer
 * text, dates in US format, refusal of another doctor's patient, and the error body. Random
 * suffixes keep names apart in the shared database.
 */
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using TalvoDor.SmartGlyc.Database.SQLiteUtlis;
using TalvoDor.SmartGlyc.Language;
using TalvoDor.SmartGlyc.Models.Database;
using UglyToad.PdfPig;
using Xunit;

namespace TalvoDor.SmartGlyc.Tests
{
    /// <summary>
    /// PatientsData/ByDateRange: the printable export of a patient's readings.
    /// </summary>
    [Collection("App")]
    public class ByDateRangeTests
    {
        private readonly AppFixture _fixture;

        public ByDateRangeTests(AppFixture fixture)
        {
            _fixture = fixture;
        }

        // A patient of the doctor signed in as username.
        private static int AddPatient(string name, string username)
        {
            // Create holds the owning user's id, which is what lets only that doctor export the
            // patient.
            var p = new Patients { Name = name, OverRangeMinLimit = 40, OverRangeMaxLimit = 250, Create = ConfigDBConnection.Query<User>("SELECT * FROM \"user\" WHERE username = ?", username).Single().Id };
            // Only the breakfast-before window has limits (70 to 130); the other windows just sort
            // readings into slots.
            p.BreakfastBeforeStartTime = "06:00"; p.BreakfastBeforeEndTime = "08:00"; p.BreakfastBeforeMinLimit = 70; p.BreakfastBeforeMaxLimit = 130;
            p.BreakfastAfterStartTime = "08:01"; p.BreakfastAfterEndTime = "10:00";
            p.LunchBeforeStartTime = "11:00"; p.LunchBeforeEndTime = "12:00";
            p.LunchAfterStartTime = "12:01"; p.LunchAfterEndTime = "14:00";
            p.DinnerBeforeStartTime = "17:00"; p.DinnerBeforeEndTime = "18:00";
            p.DinnerAfterStartTime = "18:01"; p.DinnerAfterEndTime = "20:00";
            // The night window runs from 22:00 to 06:00, across midnight.
            p.NightStartTime = "22:00"; p.NightEndTime = "06:00";
            ConfigDBConnection.Insert(p);
            return p.Id;
        }

        private static void AddReading(int patient, DateTime at, string value, string unit)
        {
            // The date and time are stored as separate parts, and the value as text with its own
            // unit.
            ConfigDBConnection.Insert(new PatientsMeterData { Patient = patient, Year = at.Year, Month = at.Month, Day = at.Day, Houre = at.Hour, Minute = at.Minute, Value = value, Unit = unit, Note = "" });
        }

        private static string Squash(string text)
        {
            return Regex.Replace(text, @"\s", "");
        }

        /// <summary>The PDF's text without white space (narrow cells wrap inside words).</summary>
        private static async Task<string> PdfText(HttpResponseMessage response)
        {
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("application/pdf", response.Content.Headers.ContentType?.MediaType);
            using var pdf = PdfDocument.Open(await response.Content.ReadAsByteArrayAsync());
            // Joins the text of all pages in order before squashing, so a match may span a page
            // break.
            return Squash(string.Concat(pdf.GetPages().Select(p => p.Text)));
        }

        [Fact]
        public async Task ExportsTheSelectedReadingsOfThePastDaysOrOfACustomRange()
        {
            var doctor = "h4-bdr-" + Guid.NewGuid().ToString("N")[..8];
            var client = await _fixture.SignIn(doctor);
            // US date format makes the export show dates as MM/dd/yyyy. The footer has two lines,
            // which squash to "TalvoClinic" and "RoomSeven".
            ConfigDBConnection.Query<SystemConfigData>("UPDATE system_config SET unit = 'mg/dL', date_format = 'US', print_bottom = ? WHERE id = 1", "Talvo Clinic\nRoom Seven");
            try
            {
                var lang = LanguageManager.Instance.Current;
                var name = "Bdr" + Guid.NewGuid().ToString("N")[..6];
                var id = AddPatient(name, doctor);
                // Each reading lands in a different slot: 07:00 in breakfast-before, 15:00 in
                // none, 11:30 in lunch-before and 23:30 in night. All fall within the past seven
                // days.
                var breakfast = DateTime.Today.AddDays(-2).AddHours(7);
                var free = DateTime.Today.AddDays(-3).AddHours(15);
                var lunch = DateTime.Today.AddDays(-4).AddHours(11.5);
                var night = DateTime.Today.AddDays(-5).AddHours(23.5);
                // 7.5 mmol/L appears as 135 (7.5 × 18) in the mg/dL system unit. This is above
                // 130, so it is flagged high.
                AddReading(id, breakfast, "7.5", "mmol/L");
                AddReading(id, free, "100", "mg/dL");
                AddReading(id, lunch, "100", "mg/dL");
                AddReading(id, night, "100", "mg/dL");
                // Both 2024 readings fall outside the past seven days. The March reading of 60
                // lies in the breakfast window, below 70; the April reading lies outside the
                // custom March range.
                AddReading(id, new DateTime(2024, 3, 10, 7, 30, 0), "60", "mg/dL");
                AddReading(id, new DateTime(2024, 4, 2, 7, 0, 0), "90", "mg/dL");

                // In "past" mode the start and end segments are placeholders; the tags come as a
                // comma-separated list.
                var past = await PdfText(await client.GetAsync($"PatientsData/ByDateRange/{id}/past/7/x/x/breakfast_beforce,sleep,no_flag"));
                Assert.Contains(name, past);
                Assert.Contains("TalvoClinic", past);
                Assert.Contains("RoomSeven", past);
                Assert.Contains(breakfast.ToString("MM/dd/yyyy"), past);
                Assert.Contains("135", past);
                Assert.Contains(Squash(lang.HighBloodSugar), past);
                Assert.Contains(free.ToString("MM/dd/yyyy"), past);
                Assert.Contains(Squash(lang.NoFlag), past);
                // The lunch slot was not chosen; the night slot runs across midnight.
                Assert.DoesNotContain(lunch.ToString("MM/dd/yyyy"), past);
                Assert.Contains(night.ToString("MM/dd/yyyy"), past);
                Assert.Contains(Squash(lang.SleepBeforce), past);
                Assert.DoesNotContain("03/10/2024", past);

                // A custom range ignores the day count and keeps only readings from the first to
                // the thirty-first of March.
                var custom = await PdfText(await client.GetAsync($"PatientsData/ByDateRange/{id}/custom/0/2024-03-01/2024-03-31/breakfast_beforce,no_flag"));
                Assert.Contains("03/10/2024", custom);
                // 60 is below the breakfast minimum of 70, so the reading is flagged low.
                Assert.Contains(Squash(lang.LowBloodSugar), custom);
                Assert.DoesNotContain("04/02/2024", custom);
                Assert.DoesNotContain(breakfast.ToString("MM/dd/yyyy"), custom);

                // Without no_flag, a reading outside the chosen slots is left out.
                var breakfastOnly = await PdfText(await client.GetAsync($"PatientsData/ByDateRange/{id}/past/7/x/x/breakfast_beforce"));
                Assert.Contains(breakfast.ToString("MM/dd/yyyy"), breakfastOnly);
                Assert.DoesNotContain(free.ToString("MM/dd/yyyy"), breakfastOnly);

                // Another doctor's patient is not exported.
                var other = await _fixture.SignIn("h4-bdr-" + Guid.NewGuid().ToString("N")[..8]);
                Assert.Equal(HttpStatusCode.NotFound, (await other.GetAsync($"PatientsData/ByDateRange/{id}/past/7/x/x/breakfast_beforce")).StatusCode);
            }
            finally
            {
                // The footer is reset in finally because the database and its system_config row
                // are shared by every test.
                ConfigDBConnection.Query<SystemConfigData>("UPDATE system_config SET print_bottom = '' WHERE id = 1");
            }
        }

        [Fact]
        public async Task AFailedExportAnswersWithTheErrorBody()
        {
            var doctor = "h4-bdr-" + Guid.NewGuid().ToString("N")[..8];
            var client = await _fixture.SignIn(doctor);
            var id = AddPatient("Bdr" + Guid.NewGuid().ToString("N")[..6], doctor);

            // An unparseable start date makes the export fail.
            var response = await client.GetAsync($"PatientsData/ByDateRange/{id}/custom/0/not-a-date/2024-03-31/no_flag");

            // The failure comes back as status 500 with a JSON body whose code is "ERROR" and
            // whose errors list is not empty.
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            var body = JObject.Parse(await response.Content.ReadAsStringAsync());
            Assert.Equal("ERROR", (string?)body["code"]);
            Assert.NotEmpty(body["errors"]!);
        }
    }
}
