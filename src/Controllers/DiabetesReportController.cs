/*
 * Builds a glucose report PDF for the signed-in user and returns it as a file download. The POST
 * action loads the user and the system config row, stores them with the request in instance
 * fields, sets the request's language and turns both SVG charts into PNG bytes before any layout
 * runs. The compose callbacks ComposeHeader and ComposeStatisticsSection take only a container and
 * read those fields and LanguageManager.Instance.Current, so all of them must be set before
 * Document.Create is called. The first page template holds the header, trend chart and statistics;
 * the second splits the meter readings into two side-by-side tables. QuestPDF renders everything
 * into a memory stream whose bytes become the response.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Svg.Skia;
using SkiaSharp;
using TalvoDor.SmartGlyc.Database.SQLiteUtlis;
using TalvoDor.SmartGlyc.Models.Database;
using TalvoDor.SmartGlyc.Models.FontEnd;
using Microsoft.AspNetCore.Authorization.Infrastructure;
using TalvoDor.SmartGlyc.Language;

namespace TalvoDor.SmartGlyc.Controllers
{
    [ApiController]
    [Route("[controller]")]
    public partial class DiabetesReportController : ControllerBase
    {
        private readonly ILogger<DiabetesReportController> _logger;
        /// <summary>
        /// PNG bytes of the trend chart, filled by GenerateDiabetesReport and drawn on the first
        /// page.
        /// </summary>
        private byte[] _ChartImage;
        /// <summary>
        /// PNG bytes of the distribution chart, drawn at a fixed 120 point height in the statistics
        /// section.
        /// </summary>
        private byte[] _PieImage;

        /// <summary>
        /// The request, user and config fields carry per-request state from the action to the
        /// compose methods, which have no parameters for it.
        /// </summary>
        private RequestExportReport _Request = new RequestExportReport();
        private User _User = new User();

        /// <summary>
        /// Holds the object LanguageManager.Instance returned at construction; the compose methods
        /// read LanguageManager.Instance.Current directly instead of this field.
        /// </summary>
        LanguageManager languageManager = LanguageManager.Instance;
        private ReportStatistics _ReportStatistics = new ReportStatistics();
        private SystemConfig _SysConfig = new SystemConfig();
        public DiabetesReportController(ILogger<DiabetesReportController> logger)
        {
            _logger = logger;
        }

        [HttpPost("generate-diabetes-report")]
        [Authorize]
        public IActionResult GenerateDiabetesReport([FromBody] RequestExportReport request)
        {
            // The user row is looked up by the authenticated name, passed as a bound "?" parameter
            // rather than spliced into the SQL text.
            string username = User.Identity?.Name;
            var user = ConfigDBConnection.Query<User>(
            $"SELECT * FROM \"user\" WHERE username = ?", username)
            .FirstOrDefault();

            // Only the first system_config row is used; its Unit, DateFormat and Language drive
            // conversion, date layout and footer style.
            var config = ConfigDBConnection.Query<SystemConfig>(
                $"SELECT * FROM \"system_config\"")
                .FirstOrDefault();

            _SysConfig = config;
            // The tables compare the limits with readings converted to the system unit.
            user.ConvertLimits(config.Unit);
            // Stored after ConvertLimits, so anything that reads _User later sees limits already
            // in the system unit.
            _User = user;
            _Request = request;
            // Sets this request's language in LanguageManager. Every lang lookup during this render,
            // including those inside the compose callbacks, reads
            // LanguageManager.Instance.Current, so this must come first.
            languageManager.SetLanguage(request.Language);
            // Read after SetLanguage so the footer lambdas below capture strings in the requested
            // language.
            BaseLanguageStrings lang = LanguageManager.Instance.Current;

            // Each SVG is measured and then rasterized at that size; Image with FitArea later
            // scales the PNG to fit its box while keeping its aspect ratio.
            var (chartWidth, chartHeight) = GetSvgDimensions(request.StrendChart);
            _ChartImage = ConvertSvgToPng(request.StrendChart, chartWidth, chartHeight);
            var (pieWidth, pieHeight) = GetSvgDimensions(request.DistributionChart);
            _PieImage = ConvertSvgToPng(request.DistributionChart, pieWidth, pieHeight);

            // QuestPDF needs a license type set before it generates a document.
            QuestPDF.Settings.License = LicenseType.Community;
            using var memoryStream = new MemoryStream();
 
            Document.Create(container =>
            {
                container.Page(page =>
                {
                    // Set the page size and margins
                    page.Size(PageSizes.A4);
                    page.Margin(0.5f, Unit.Centimetre);
                    page.PageColor(Colors.White);
                    page.DefaultTextStyle(x => x.FontSize(10));

                    page.Content()
                        .PaddingVertical(10f, Unit.Point)
                        .Column(column =>
                        {
                            // Header
                            column.Item().Element(ComposeHeader);
                            //twe line
                            column.Item().PaddingTop(5f, Unit.Point).LineHorizontal(1f, Unit.Point).LineColor(Colors.Grey.Medium);

                            //chart_container
                            column.Item().PaddingTop(60f, Unit.Point);
                            column.Item().PaddingTop(5f, Unit.Point)
                            .AlignCenter()
                            .AlignMiddle()
                            .Image(_ChartImage, ImageScaling.FitArea);

                            column.Item().PaddingTop(10f, Unit.Point).Element(ComposeStatisticsSection);
                            column.Item().PaddingTop(10f, Unit.Point).LineHorizontal(1f, Unit.Point).LineColor(Colors.Grey.Medium);
                        });

                    // The footer style follows the system config language, not request.Language.
                    // For "en-US" page 2 of 5 reads "2 of 5"; otherwise it reads lang.CurrentPage,
                    // "2", lang.Page, "-", lang.TotalPage, "5", lang.Pages with spaces between.
                    if (config.Language == "en-US")
                    {
                        page.Footer()
                        .AlignCenter()
                        .Text(x =>
                        {
                            x.CurrentPageNumber();
                            x.Span(" of ");
                            x.TotalPages();
                        });
                    }
                    else
                    {
                        page.Footer()
                        .AlignCenter()
                        .Text(x =>
                        {
                            x.Span(lang.CurrentPage + " ");
                            x.CurrentPageNumber();
                            x.Span($" {lang.Page} - {lang.TotalPage} ");
                            x.TotalPages();
                            x.Span(" " + lang.Pages);
                        });
                    }
                });

                // The second page template holds the readings tables; its content can flow over
                // several pages, and its footer is drawn on each of them.
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(1, Unit.Centimetre);
                    page.PageColor(Colors.White);
                    page.DefaultTextStyle(x => x.FontSize(10));

                    page.Content()
                        .PaddingVertical(3f, Unit.Point)
                        .Column(column =>
                        {
                            // Header
                            column.Item().Element(ComposeHeader);
                            //twe line
                            column.Item().PaddingTop(5f, Unit.Point).LineHorizontal(1f, Unit.Point).LineColor(Colors.Grey.Medium);

                            column.Item().PaddingTop(10f, Unit.Point).Row(row =>
                            {
                                // Fetch meter data

                                var meterData = GetMeterData();
                                var leftTableData = new List<MeterData>();
                                var rightTableData = new List<MeterData>();

                                // Readings are numbered from 1 in the order GetMeterData yields
                                // them, and Id is written onto each object in place.
                                int i = 0;
                                foreach (var data in meterData)
                                {
                                    data.Id = i + 1;
                                    // The first 72 readings split 36 and 36: indexes 0 to 35 go
                                    // left, 36 to 71 go right.
                                    if (i < 72)
                                    {
                                        if (i < 36)
                                        {
                                            leftTableData.Add(data);
                                        }
                                        else
                                        {
                                            rightTableData.Add(data);
                                        }
                                    }
                                    else
                                    {
                                        // Past index 72 the readings fall into blocks of 84, with
                                        // the first 42 of each block going left and the rest going
                                        // right. For i = 100, remainingIndex is 28 and rowIndex is
                                        // 28, so it goes left; for i = 120, remainingIndex is 48,
                                        // so it goes right.
                                        int remainingIndex = i - 72;
                                        int pageNumber = remainingIndex / 84;
                                        int rowIndex = remainingIndex % 84;

                                        if (rowIndex < 42)
                                        {
                                            leftTableData.Add(data);
                                        }
                                        else
                                        {
                                            rightTableData.Add(data);
                                        }
                                    }

                                    i++;
                                }

                                // The two lists become two equal-width columns, each a table of
                                // its own; each list holds its blocks in reading order, one after
                                // another.
                                row.RelativeItem(1).Element(b => ComposeTableWithData(b, leftTableData));
                                row.RelativeItem(1).Element(b => ComposeTableWithData(b, rightTableData));
                            });
                        });

                    if (config.Language == "en-US")
                    {
                        page.Footer()
                        .AlignCenter()
                        .Text(x =>
                        {
                            x.CurrentPageNumber();
                            x.Span(" of ");
                            x.TotalPages();
                        });
                    }
                    else
                    {
                        page.Footer()
                        .AlignCenter()
                        .Text(x =>
                        {
                            x.Span(lang.CurrentPage + " ");
                            x.CurrentPageNumber();
                            x.Span($" {lang.Page} - {lang.TotalPage} ");
                            x.TotalPages();
                            x.Span(" " + lang.Pages);
                        });
                    }

                });
            })
            .GeneratePdf(memoryStream);

            memoryStream.Seek(0, SeekOrigin.Begin);
            // The rendered bytes are returned with the PDF content type and the fixed download
            // name diabetes_report.pdf.
            return File(memoryStream.ToArray(), "application/pdf", "diabetes_report.pdf");
        }
        //Header of PDF
        void ComposeHeader(IContainer container)
        {
            // Uses the language that GenerateDiabetesReport set earlier for this request.
            BaseLanguageStrings lang = LanguageManager.Instance.Current;
            string age = CalculateAge(_User.BirthDate);
            string startTime = string.Empty;
            string endTime = string.Empty;
            string diabetesType = string.Empty;
            string queryDate = string.Empty;
            string birthDate = string.Empty;
            string tags = string.Empty;

            DateTime startD;
            DateTime endD;
            // In "past" mode the range ends now and starts QueryDays days earlier, so 14 gives the
            // last two weeks. Any other mode parses StartDate and EndDate with DateTime.Parse,
            // which uses the current culture and throws FormatException on text it cannot read.
            if (_Request.QueryMode == "past")
            {
                startD = DateTime.Now.AddDays(-_Request.QueryDays);
                endD = DateTime.Now;
            }
            else
            {
                startD = DateTime.Parse(_Request.StartDate);
                endD = DateTime.Parse(_Request.EndDate);
            }

            // "US" puts the month first and any other value puts the day first: month 3, day 5
            // gives "03/05/yyyy" or "05/03/yyyy". In .NET custom formats "/" is the culture's date
            // separator, so the printed separator follows the current culture.
            if (_SysConfig.DateFormat == "US")
            {
                startTime = startD.ToString("MM/dd/yyyy");
                endTime = endD.ToString("MM/dd/yyyy");
                queryDate = DateTime.Now.ToString("MM/dd/yyyy");
                birthDate = DateTime.Parse(_User.BirthDate).ToString("MM/dd/yyyy");
            }
            else
            {
                startTime = startD.ToString("dd/MM/yyyy");
                endTime = endD.ToString("dd/MM/yyyy");
                queryDate = DateTime.Now.ToString("dd/MM/yyyy");
                birthDate = DateTime.Parse(_User.BirthDate).ToString("dd/MM/yyyy");
            }


            // Any IsDiabetic value not listed, null included, falls back to the DiabeticType0
            // label.
            switch (_User.IsDiabetic)
            {
                case "diabetic0":
                    diabetesType = lang.DiabeticType0;
                    break;
                case "diabetic1":
                    diabetesType = lang.DiabeticType1;
                    break;
                case "diabetic2":
                    diabetesType = lang.DiabeticType2;
                    break;
                case "diabetic3":
                    diabetesType = lang.DiabeticType3;
                    break;
                case "diabetic4":
                    diabetesType = lang.DiabeticType4;
                    break;
                case "diabetic5":
                    diabetesType = lang.DiabeticType5;
                    break;
                default:
                    diabetesType = lang.DiabeticType0;
                    break;
            }

            // Each requested tag key maps to its localized label, and unknown keys are dropped by
            // the Where filter. For example ["lunch_after", "sleep", "other"] becomes the
            // LunchAfter label, " / ", then the SleepBeforce label.
            tags = string.Join(" / ", _Request.Tags.Select(tag =>
            {
                if (tag == "breakfast_beforce") return lang.BreakfastBeforce;
                if (tag == "breakfast_after") return lang.BreakfastAfter;
                if (tag == "lunch_beforce") return lang.LunchBeforce;
                if (tag == "lunch_after") return lang.LunchAfter;
                if (tag == "dinner_beforce") return lang.DinnerBeforce;
                if (tag == "dinner_after") return lang.DinnerAfter;
                if (tag == "sleep") return lang.SleepBeforce;
                if (tag == "no_flag") return lang.NoFlag;
                return null; // Handle unknown tags
            }).Where(tag => tag != null)); // Filter out nulls if any

            // The header is a single column of rows, and the leading spaces on each row's first
            // cell indent the left column of text. Labels and values are separated by a full-width
            // colon.
            container.Row(row =>
            {
                // 左边标题信息

                row.RelativeItem()
                .Column(col =>
                {
                    // line 1
                    col.Item().Row(r =>
                    {
                        // Three items of weight 3 split the row into equal thirds: account,
                        // diabetes type and query date.
                        r.RelativeItem(3).Text($"        {lang.AccountNumber}：{_User.Id}").Bold();
                        r.RelativeItem(3).Text(lang.TypesOfDiabetes + "：" + diabetesType).Bold();
                        r.RelativeItem(3).Text(lang.QueryDate + "：" + queryDate).Bold();
                    });

                    col.Item().PaddingTop(5f, Unit.Point).Row(r =>
                    {
                        r.RelativeItem(3).Text("        " + lang.Name + "：" + _User.Name);
                        r.RelativeItem(3).Text($"{lang.Height}：{_User.Height}{lang.HeightUnit}");
                        r.RelativeItem(3).Text($"{lang.DailyMeasurements}：{_User.MeasurementTimes}{lang.Times}");
                    });

                    col.Item().PaddingTop(5f, Unit.Point).Row(r =>
                    {
                        r.RelativeItem(3).Text("        " + lang.Birthday + "：" + birthDate);
                        r.RelativeItem(3).Text($"{lang.Weight}：{_User.Weight}{lang.WeightUnit}");
                        r.RelativeItem(3).Text($"{lang.DailyExerciseTime}：{_User.ExerciseMinutes}{lang.Minute}");
                    });

                    col.Item().PaddingTop(5f, Unit.Point).Row(r =>
                    {
                        r.RelativeItem(3).Text("        " + lang.Age + "：" + age);
                        // Weights 3, 5 and 1 give the date range 5/9 of the row so both dates fit
                        // on one line, with an empty 1/9 cell after it.
                        r.RelativeItem(5).Text($"{lang.QueryDateTimeRange}：{startTime} ~ {endTime}");
                        r.RelativeItem(1).Text("");
                    });

                    col.Item().PaddingTop(5f, Unit.Point).Row(r =>
                    {
                        // As the only item in its row, this cell takes the full width whatever its
                        // weight, so a long tag list has room.
                        r.RelativeItem(2).Text("        " + lang.QueryRange + "：" + tags);
                    });
                });
            });

        }

        /// <summary>
        /// Lays out three equal columns (weight 2 each): statistics, glucose distribution and the
        /// pie chart with its legend. Every number comes straight from _Request as sent and is not
        /// recomputed here; only the unit comes from _SysConfig.
        /// </summary>
        void ComposeStatisticsSection(IContainer container)
        {
            BaseLanguageStrings lang = LanguageManager.Instance.Current;
            container
                .Column(column =>
                {
                    column.Item().Row(row =>
                    {
                        // Left section: Statistics
                        row.RelativeItem(2).Column(col =>
                        {
                            // The ?? "" guards pass an empty string to Text when a language string
                            // is missing.
                            col.Item().Text(lang.Statistics ?? "").Bold();
                            col.Item().PaddingTop(5f, Unit.Point).Text($"{lang.NumberOfDetections}：{_Request.Statistics.DetectionsCount}");
                            col.Item().PaddingTop(5f, Unit.Point).Text($"{lang.AverageNumberOfTestsPerDay}：{_Request.Statistics.DetectionsCountOfDay}");
                            // Average and standard deviation carry the system unit as a suffix,
                            // while A1C is printed as a percentage.
                            col.Item().PaddingTop(5f, Unit.Point).Text($"{lang.AverageValue}：{_Request.Statistics.Average} {_SysConfig.Unit}");
                            col.Item().PaddingTop(5f, Unit.Point).Text($"{lang.StandardDeviation}：{_Request.Statistics.StandardDeviation} {_SysConfig.Unit}");
                            col.Item().PaddingTop(5f, Unit.Point).Text($"{lang.A1C}：{_Request.Statistics.A1C}%");
                        });

                        // Middle section: Blood sugar distribution
                        row.RelativeItem(2).Column(col =>
                        {
                            col.Item().Text(lang.BloodSugarDistribution ?? "").Bold();
                            // The three distribution values are printed as received with a "%"
                            // appended; Hight is the field name on the request model.
                            col.Item().PaddingTop(5f, Unit.Point).Text($"{lang.HighBloodSugarRatio}：{_Request.Distribution.Hight}%");
                            col.Item().PaddingTop(5f, Unit.Point).Text($"{lang.LowBloodSugarRatio}：{_Request.Distribution.Low}%");
                            col.Item().PaddingTop(5f, Unit.Point).Text($"{lang.WithinTargetRange}：{_Request.Distribution.Normal}%");
                        });

                        // Right section: Chart
                        row.RelativeItem(2).Column(col =>
                        {
                            col.Item().Text(lang.BloodGlucoseTestDistribution ?? "").Bold();
                            // The pie image is boxed to 120 points high, and FitArea scales it
                            // inside that box without distortion.
                            col.Item().PaddingTop(5f, Unit.Point)
                            .AlignCenter()
                            .AlignMiddle()
                            .Height(120)
                            .Image(_PieImage, ImageScaling.FitArea);
                            // Legend
                            col.Item().Row(r =>
                            {
                                r.RelativeItem(1).Column(c =>
                                {
                                    c.Item().Row(legendRow =>
                                    {
                                        // Each legend entry is a 15 point constant slot holding a
                                        // 10 by 10 colour swatch, followed by a 6 point label in a
                                        // relative cell: green for normal, red for high and blue
                                        // for low.
                                        legendRow.ConstantItem(15).Height(10).Width(10).Background(Colors.Green.Medium);
                                        legendRow.RelativeItem(1).PaddingLeft(5f, Unit.Point).Text(lang.NormalBloodSugar ?? "").FontSize(6);
                                        legendRow.ConstantItem(15).Height(10).Width(10).Background(Colors.Red.Medium);
                                        legendRow.RelativeItem(1).PaddingLeft(5f, Unit.Point).Text(lang.HighBloodSugar ?? "").FontSize(6);
                                        legendRow.ConstantItem(15).Height(10).Width(10).Background(Colors.Blue.Medium);
                                        legendRow.RelativeItem(1).PaddingLeft(5f, Unit.Point).Text(lang.LowBloodSugar ?? "").FontSize(6);
                                    });
                                });
                            });
                        });


                    });
                });
        }
    }
}
