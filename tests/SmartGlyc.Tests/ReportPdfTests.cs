/*
 * Tests the PDF reports produced for a signed-in user and for one of that user's patients. They
 * check the listed rows, the glucose cell colours and the language of labels and footer. Each test
 * stores the profile from Information and the five Readings, then posts a Report request and
 * parses the response with PdfPig. Text joins all words with no spaces, so the expected strings
 * are written without spaces. The language test changes the stored system language and resets it
 * to en-US in a finally block.
 */
using System.Net;
using System.Net.Http.Json;
using TalvoDor.SmartGlyc.Database.SQLiteUtlis;
using UglyToad.PdfPig;
using Xunit;

namespace TalvoDor.SmartGlyc.Tests
{
    [Collection("App")]
    public class ReportPdfTests
    {
        /// <summary>
        /// A small SVG line chart, sent as both chart fields of every report request.
        /// </summary>
        private const string Svg = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"400\" height=\"200\" viewBox=\"0 0 400 200\"><polyline points=\"0,150 100,80 200,120 300,40\" stroke=\"blue\" fill=\"none\"/></svg>";
        private readonly AppFixture _fixture;

        public ReportPdfTests(AppFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// All slots use the range 70-180, the same as the profile's blood-sugar limits.
        /// </summary>
        private static object Slot(string start, string end) => new { StartTime = start, EndTime = end, LowerLimit = 70, UpperLimit = 180 };

        // Breakfast 06:00-10:00, lunch 11:00-14:00, dinner 17:00-20:00, sleep 22:00-05:00; range 70-180.
        private static object Information(string name) => new
        {
            Name = name, BirthDate = "1980-02-01", Email = "e@x", DiabetesType = "diabetic2", Case = "MRN-" + name, Height = 170, Weight = 70, DailyMeasurements = 4, DailyExercise = 30,
            MealSettings = new { BreakfastBefore = Slot("06:00", "08:00"), BreakfastAfter = Slot("08:01", "10:00"), LunchBefore = Slot("11:00", "12:00"), LunchAfter = Slot("12:01", "14:00"), DinnerBefore = Slot("17:00", "18:00"), DinnerAfter = Slot("18:01", "20:00"), Bedtime = Slot("22:00", "05:00") },
            BloodSugarSettings = new { LowerLimit = 70, UpperLimit = 180 }
        };

        /// <summary>
        /// Tags pick which slots the report lists and are sent as spelled here. The date range
        /// covers 2024-03-05 to 2024-03-07, and the statistics are supplied by the request, so
        /// 128.3 shows up in the report text.
        /// </summary>
        private static object Report(string language, params string[] tags) => new
        {
            Language = language, QueryMode = "range", QueryDays = 0, StartDate = "2024-03-05", EndDate = "2024-03-07", Tags = tags, StrendChart = Svg, DistributionChart = Svg,
            Statistics = new { DetectionsCount = 3, DetectionsCountOfDay = 1.5, Average = 128.3, StandardDeviation = 55.1, A1C = 6.1 },
            Distribution = new { Hight = 33.3, Low = 33.3, Normal = 33.4 }
        };

        // 07:00 low, 09:00 in range, 12:30 high, 15:00 in no slot, 23:30 at night.
        private static readonly (string Time, int Value)[] Readings = { ("2024-03-05 07:00", 65), ("2024-03-05 09:00", 120), ("2024-03-06 12:30", 200), ("2024-03-07 15:00", 143), ("2024-03-06 23:30", 150) };

        /// <summary>
        /// Status and content type are checked first, so a failed request fails here and not inside
        /// the PDF parser.
        /// </summary>
        private static async Task<UglyToad.PdfPig.PdfDocument> Pdf(HttpResponseMessage response)
        {
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("application/pdf", response.Content.Headers.ContentType?.MediaType);
            return PdfDocument.Open(await response.Content.ReadAsByteArrayAsync());
        }

        // The words in drawing order with no spaces, since narrow cells wrap their text.
        private static string Text(UglyToad.PdfPig.PdfDocument pdf) => string.Concat(pdf.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));

        /// <summary>
        /// The profile with its slots is posted before any reading.
        /// </summary>
        private async Task<HttpClient> UserWithReadings(string name)
        {
            var client = await _fixture.SignIn(name);
            (await client.PostAsJsonAsync("Information", Information(name))).EnsureSuccessStatusCode();
            foreach (var (time, value) in Readings)
            {
                (await client.PostAsJsonAsync("ReportData/addLog", new { Datetime = time, Value = value, Notes = "n", Unit = "mg/dL" })).EnsureSuccessStatusCode();
            }
            return client;
        }

        [Fact]
        public async Task DiabetesReport_ListsTheTaggedReadingsWithSlotAndRangeColour()
        {
            var client = await UserWithReadings("h3drc");
            // Four slots are chosen, so the 09:00 breakfast-after reading should not be listed.
            using var pdf = await Pdf(await client.PostAsJsonAsync("DiabetesReport/generate-diabetes-report", Report("en-US", "breakfast_beforce", "lunch_after", "sleep", "no_flag")));
            var text = Text(pdf);
            Assert.Contains("Name：h3drc", text);
            Assert.Contains("03/05/2024~03/07/2024", text);
            Assert.Contains("128.3mg/dL", text);
            // Each row is No., date, glucose, (insulin), slot, (carb), note, (meter); the time and
            // the slot's second word wrap onto a second line. 09:00 lies in the unchosen slot after
            // breakfast; 23:30 in the night slot across midnight.
            Assert.Contains("12024/3/565Beforen07:00Breakfast22024/3/6200Aftern12:30Lunch32024/3/7143NoFlagn15:0042024/3/6150Beforen23:30Sleep", text);
            Assert.DoesNotContain("09:00", text);
            // The footer shows "1 of N" in English, with the spaces removed by Text.
            Assert.Contains($"1of{pdf.NumberOfPages}", text);

            // The glucose cell is red outside the user's 70-180 range and green inside it.
            var page = pdf.GetPage(pdf.NumberOfPages);
            // Fill finds the word's centre and returns the colour of the last filled path whose
            // box contains it. That is the path painted last, on top.
            string Fill(string value)
            {
                var word = page.GetWords().First(w => w.Text == value).BoundingBox.Centroid;
                var path = page.Paths.Last(p => p.IsFilled && p.GetBoundingRectangle() is { } r && r.Left <= word.X && word.X <= r.Right && r.Bottom <= word.Y && word.Y <= r.Top);
                return path.FillColor!.ToRGBValues().ToString();
            }
            // 65 and 200 both lie outside 70-180 and share a colour; 143 lies inside and must
            // differ.
            Assert.Equal(Fill("65"), Fill("200"));
            Assert.NotEqual(Fill("65"), Fill("143"));
        }

        [Fact]
        public async Task PatientsReport_ListsIndexDateTimeValueUnitAndSlot_UnknownIdIs404()
        {
            var client = await _fixture.SignIn("h3pdc");
            (await client.PostAsJsonAsync("PatientsData/add_patients_data", Information("h3patient"))).EnsureSuccessStatusCode();
            // Patients are read as raw dictionaries, keyed by the lowercase JSON names "name" and
            // "id".
            var all = await client.GetFromJsonAsync<List<Dictionary<string, object>>>("PatientsData/all");
            var id = all!.Single(p => p["name"].ToString() == "h3patient")["id"].ToString();
            foreach (var (time, value) in Readings)
            {
                (await client.PostAsJsonAsync($"PatientsData/addLog?id={id}", new { Datetime = time, Value = value, Notes = "n", Unit = "mg/dL" })).EnsureSuccessStatusCode();
            }

            using var pdf = await Pdf(await client.PostAsJsonAsync($"PatientsData/patients_report?id={id}", Report("en-US", "breakfast_beforce", "lunch_after", "sleep", "no_flag")));
            var text = Text(pdf);
            Assert.Contains("MedicalRecordNumber：", text);
            Assert.Contains("MRN-h3patient", text);
            Assert.Contains("Name：h3patient", text);
            Assert.Contains("No.DateTimeValueUnitFlag", text);
            // The patient report has separate date and time columns and a unit column, with the
            // slot as one word pair.
            Assert.Contains("12024/3/507:0065mg/dLBeforeBreakfast22024/3/612:30200mg/dLAfterLunch32024/3/715:00143mg/dLNoFlag42024/3/623:30150mg/dLBeforeSleep", text);
            Assert.DoesNotContain("09:00", text);

            // An id with no patient gives 404, not a PDF.
            var missing = await client.PostAsJsonAsync("PatientsData/patients_report?id=999999", Report("en-US", "no_flag"));
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
        }

        [Fact]
        public async Task ReportLanguage_FollowsTheRequest_FooterFollowsTheStoredLanguage()
        {
            var client = await UserWithReadings("h3lang");
            // The French request changes the labels, but the footer stays in English because the
            // stored language is still en-US.
            using (var pdf = await Pdf(await client.PostAsJsonAsync("DiabetesReport/generate-diabetes-report", Report("fr-FR", "breakfast_beforce"))))
            {
                var text = Text(pdf);
                Assert.Contains("Nom：h3lang", text);
                Assert.Contains("AvantlePetit-Déjeuner", text);
                Assert.Contains($"1of{pdf.NumberOfPages}", text);
            }

            // This UPDATE has no WHERE clause, so it changes the language on every row of
            // system_config.
            ConfigDBConnection.Query<Models.Database.SystemConfig>("UPDATE system_config SET language = 'zh-TW'");
            try
            {
                using var pdf = await Pdf(await client.PostAsJsonAsync("DiabetesReport/generate-diabetes-report", Report("zh-TW", "breakfast_beforce")));
                var text = Text(pdf);
                Assert.Contains("姓名：h3lang", text);
                Assert.Contains("早餐前", text);
                Assert.Contains($"第1頁-共{pdf.NumberOfPages}頁", text);
            }
            finally
            {
                // The reset runs even if an assertion fails, so other tests in the collection see
                // en-US again.
                ConfigDBConnection.Query<Models.Database.SystemConfig>("UPDATE system_config SET language = 'en-US'");
            }
        }
    }
}
