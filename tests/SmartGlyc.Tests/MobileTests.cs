/*
 * Integration tests for the mobile meter-data endpoints under PatientsData: bulk saving, reading
 * back with per-slot judgement, warnings and PDF export. Each test signs in through the shared
 * fixture and creates its own patient with Patient. It then posts readings built by Reading
 * through Post and checks the typed response or the returned PDF. All times are local DateTimes
 * turned into Unix milliseconds by Ms. Each test uses its own patient name and device id.
 */
using System.Net.Http.Json;
using TalvoDor.SmartGlyc.Models.Database;
using TalvoDor.SmartGlyc.Responses.Mobile;
using UglyToad.PdfPig;
using Xunit;

namespace TalvoDor.SmartGlyc.Tests
{
    /// <summary>
    /// xUnit gives every class in the "App" collection one shared AppFixture instance and runs
    /// those classes one after another, not in parallel.
    /// </summary>
    [Collection("App")]
    public class MobileTests
    {
        private readonly AppFixture _fixture;

        public MobileTests(AppFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Every slot here carries the same 70-140 limits; only the times differ.
        /// </summary>
        private static object Slot(string start, string end) => new { StartTime = start, EndTime = end, LowerLimit = 70, UpperLimit = 140 };

        // A new patient: breakfast-before as given, other slots only at 12:00, limits 70-140, over-range 60-250.
        private async Task<(HttpClient Client, string Id)> Patient(string name, string breakfastStart = "06:00", string breakfastEnd = "07:59")
        {
            // The signed-in client is reused for every later call, so the patient belongs to this
            // user.
            var client = await _fixture.SignIn(name);
            var noon = Slot("12:00", "12:00");
            (await client.PostAsJsonAsync("PatientsData/add_patients_data", new
            {
                Name = name, BirthDate = "1980-01-01", Email = "e@x", DiabetesType = "1", Case = "MRN-" + name, Height = 170, Weight = 70, DailyMeasurements = 4, DailyExercise = 30,
                MealSettings = new { BreakfastBefore = Slot(breakfastStart, breakfastEnd), BreakfastAfter = noon, LunchBefore = noon, LunchAfter = noon, DinnerBefore = noon, DinnerAfter = noon, Bedtime = noon },
                BloodSugarSettings = new { LowerLimit = 60, UpperLimit = 250 }
            })).EnsureSuccessStatusCode();
            var patients = await client.GetFromJsonAsync<List<Patients>>("PatientsData/all");
            // Single throws on zero or several matches, so each patient name must be unique among
            // the rows this user can see.
            return (client, patients!.Single(p => p.Name == name).Id.ToString());
        }

        /// <summary>
        /// DateTime.Today and DateTime.Now are Local, so the local offset is applied; 07:00 local
        /// becomes the UTC instant of that clock time.
        /// </summary>
        private static long Ms(DateTime t) => new DateTimeOffset(t).ToUnixTimeMilliseconds();

        /// <summary>
        /// A null PatientId leaves the server to find the patient from the device id, as the first
        /// test expects.
        /// </summary>
        private static PatientsMeterData Reading(DateTime t, string value, string device, string? patientId = null, string unit = "mg/dL")
            => new() { ReadingTimestamp = Ms(t), Value = value, Unit = unit, DeviceId = device, PatientId = patientId };

        /// <summary>
        /// EnsureSuccessStatusCode throws only on a non-2xx status. Responses whose Result is ERROR
        /// still come back as typed objects, as later tests check.
        /// </summary>
        private static async Task<T> Post<T>(HttpClient client, string action, object request)
        {
            var response = await client.PostAsJsonAsync("PatientsData/" + action, request);
            response.EnsureSuccessStatusCode();
            return (await response.Content.ReadFromJsonAsync<T>())!;
        }

        /// <summary>
        /// The window is given as start and end Unix milliseconds.
        /// </summary>
        private static Task<MeterDataResponse> Read(HttpClient client, string id, DateTime start, DateTime end)
            => Post<MeterDataResponse>(client, "GetMeterData", new { PatientID = id, StartTimestamp = Ms(start), EndTimestamp = Ms(end) });

        [Fact]
        public async Task SaveBulkData_StoresReadingsUnderTheDevicesPatientOncePerMinuteWithTheAverage()
        {
            var (client, id) = await Patient("mobile-save");
            var day = DateTime.Today.AddDays(-1);
            var first = await Post<SaveBulkDataResponse>(client, "SaveBulkData", new { BulkData = new[] { Reading(day.AddHours(7), "100", "dev-save", id), Reading(day.AddHours(9), "120", "dev-save", id) } });
            // No PatientId: the device's patient; 07:00 is stored already.
            var second = await Post<SaveBulkDataResponse>(client, "SaveBulkData", new { BulkData = new[] { Reading(day.AddHours(10), "7", "dev-save", unit: "mmol/L"), Reading(day.AddHours(7), "100", "dev-save") } });
            Assert.True(first.IsOK && second.IsOK);
            var read = await Read(client, id, day, day.AddDays(1));
            // Readings come back in time order. The second 07:00 reading is not stored again, and
            // the mmol/L value keeps its raw text "7".
            Assert.Equal(new[] { "100", "120", "7" }, read.Data!.Select(d => d.Value));
            Assert.All(read.Data!, d => Assert.Equal(id, d.PatientId));
            var patient = await client.GetFromJsonAsync<Patients>($"PatientsData/patients_data?id={id}");
            // The average converts 7 mmol/L to 126 mg/dL (7 × 18): (100 + 120 + 126) / 3 ≈ 115.33,
            // compared to 2 decimal places.
            Assert.Equal((100 + 120 + 126) / 3.0, patient!.BloodGlucoseAvg, 2);
        }

        [Fact]
        public async Task GetMeterData_JudgesReadingsInTheirSlotsAndRefusesLongSpans()
        {
            var (client, id) = await Patient("mobile-read");
            var day = DateTime.Today.AddDays(-2);
            await Post<SaveBulkDataResponse>(client, "SaveBulkData", new { BulkData = new[] { Reading(day.AddHours(7), "150", "dev-read", id), Reading(day.AddHours(3), "3", "dev-read", id, "mmol/L") } });
            var read = await Read(client, id, day, day.AddDays(1));
            // Results are ordered by time, so the 03:00 reading comes before 07:00 although it was
            // posted second.
            Assert.Equal(new[] { "3", "150" }, read.Data!.Select(d => d.Value));
            var r = read.PatientResults!;
            // 3 mmol/L becomes 54 mg/dL. 03:00 lies in no slot, so it is judged against the
            // over-range 60~250, where 54 is TooLow.
            Assert.Equal(("NoFlag", 54.0, "TooLow", "60~250"), (r[0].Flag, r[0].Value, r[0].Status, r[0].Settings));
            // 07:00 falls in breakfast-before (06:00-07:59), and 150 exceeds that slot's upper
            // limit of 140.
            Assert.Equal(("BreakfastBefore", 150.0, "TooHigh", "70~140"), (r[1].Flag, r[1].Value, r[1].Status, r[1].Settings));
            // Fifteen days is 21600 minutes, above the 20160-minute (14-day) limit the message
            // names.
            var refused = await Read(client, id, day, day.AddDays(15));
            Assert.Equal(MobileResponse.ResultOptions.ERROR, refused.Result);
            Assert.Contains("greater than 20160 minutes", refused.Message);
        }

        [Fact]
        public async Task GetWarning_GivesThresholdsGapsPrognosisAndFreeTimeReadingsAndDropsOldOnes()
        {
            // Every slot only at 12:00, so readings at hh:30 and hh:35 lie in none.
            var (client, id) = await Patient("mobile-warn", "12:00", "12:00");
            var t = DateTime.Now.AddHours(-2);
            // free is hh:30 of the hour two hours ago, so it is between 90 and 150 minutes before
            // now.
            var free = new DateTime(t.Year, t.Month, t.Day, t.Hour, 30, 0);
            var gap = free.AddDays(-5);
            await Post<SaveBulkDataResponse>(client, "SaveBulkData", new { BulkData = new[] { Reading(free.AddDays(-400), "100", "dev-warn", id), Reading(gap, "100", "dev-warn", id), Reading(gap.AddMinutes(5), "100", "dev-warn", id), Reading(gap.AddHours(2), "100", "dev-warn", id), Reading(free, "300", "dev-warn", id) } });
            var warning = await Post<WarningResponse>(client, "GetWarning", new { RequestedByPatient = true, AssociatedId = id, PatientId = "0" });
            Assert.Equal(id, warning.PatientId);
            Assert.Equal((60.0, 250.0), (warning.Thresholds!.BloodSugarSettings.LowerLimit, warning.Thresholds.BloodSugarSettings.UpperLimit));
            Assert.Equal(("12:00", 140.0), (warning.Thresholds.MealSettings.Bedtime.StartTime, warning.Thresholds.MealSettings.Bedtime.UpperLimit));
            // Only the 300 reading is expected here; the 100 readings also lie outside every slot.
            Assert.Equal(300, Assert.Single(warning.FreeType!).Value);
            // The 5-minute step from gap to gap+5 is not listed. The 115-minute step and the
            // roughly five-day step up to free are. The 400-day-old reading forms no gap.
            Assert.Equal(new[] { (Ms(gap.AddMinutes(5)), Ms(gap.AddHours(2))), (Ms(gap.AddHours(2)), Ms(free)) }, warning.ConnectionDown!.Select(c => (c.StartTimestamp, c.EndTimestamp)));
            Assert.Equal(Ms(free), warning.ConnectionDownRecovery!.DownSinceTimestamp);
            // With free between 90 and 150 minutes before now, the minutes since the last reading
            // fall in this inclusive range.
            Assert.InRange(warning.ConnectionDownRecovery.Minutes, 90, 150);
            // The 400-day-old reading no longer appears when reading its own day back.
            Assert.Empty((await Read(client, id, free.AddDays(-401), free.AddDays(-399))).Data!);
        }

        [Fact]
        public async Task ExportMeterData_GivesAPdfWithTheRowsAndFourImagesAndErrorsWithoutReadings()
        {
            var (client, id) = await Patient("mobile-export");
            var day = DateTime.Today.AddDays(-3);
            await Post<SaveBulkDataResponse>(client, "SaveBulkData", new { BulkData = new[] { Reading(day.AddHours(7), "150", "dev-export", id), Reading(day.AddHours(15), "90", "dev-export", id) } });
            var export = await Post<ExportMeterDataResponse>(client, "ExportMeterData", new { PatientID = id, DeviceID = "dev-export", StartTimestamp = Ms(day), EndTimestamp = Ms(day.AddDays(1)) });
            Assert.Equal(MobileResponse.ResultOptions.OK, export.Result);
            using var pdf = PdfDocument.Open(export.Content!);
            var rows = string.Join(" ", pdf.GetPage(1).GetWords().Select(w => w.Text));
            // 15:00 lies in no slot here, since every other slot is only at 12:00, so its row
            // shows NoFlag.
            Assert.All(new[] { $"{day:yyyy-MM-dd}", "07:00", "150", "BreakfastBefore", "TooHigh", "15:00", "NoFlag" }, word => Assert.Contains(word, rows));
            // Images are counted over all pages, not only the first.
            Assert.Equal(4, pdf.GetPages().Sum(p => p.GetImages().Count()));
            // This window, two days before the stored readings, holds none, so the export answers
            // ERROR.
            var empty = await Post<ExportMeterDataResponse>(client, "ExportMeterData", new { PatientID = id, DeviceID = "dev-export", StartTimestamp = Ms(day.AddDays(-2)), EndTimestamp = Ms(day.AddDays(-1)) });
            Assert.Equal(MobileResponse.ResultOptions.ERROR, empty.Result);
        }
    }
}
