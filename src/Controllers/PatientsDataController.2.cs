/*
 * Builds a two-page A4 glucose report PDF for one patient that belongs to the caller, and returns
 * it as a download. The POST action loads the patient row and the system config, then stores them
 * with the request body in instance fields. It renders the request's two SVG charts to images and
 * lays out the document with QuestPDF. ComposeHeader and ComposeStatisticsSection are element
 * callbacks that take only a container and read those fields, so they work only after the action
 * has filled them in. The second page set splits meter readings into left and right tables using
 * fixed block sizes.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using TalvoDor.SmartGlyc.Database.SQLiteUtlis;
using TalvoDor.SmartGlyc.Language;
using TalvoDor.SmartGlyc.Models.Database;
using TalvoDor.SmartGlyc.Models.FontEnd;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SkiaSharp;
using Svg.Skia;
using Document = QuestPDF.Fluent.Document;

namespace TalvoDor.SmartGlyc.Controllers;

/// <summary>
/// 病患數據控制器
/// </summary>
public partial class PatientsDataController : ControllerBase
{
    /// <summary>
    /// 取得病患報告
    /// </summary>
    [HttpPost("patients_report")]
    public IActionResult GetPatientsReport([FromQuery] int? id, [FromBody] RequestExportReport request)
    {
        // Without an id nothing is queried, and the action falls through to the same not-found
        // result used for an unknown patient.
        if (id != null)
        {
            _PatientID = id;
            // The "create" column is matched against CallerId(), so a patient id owned by another
            // caller finds no row. The response is then the same not-found result as for a missing
            // id, rather than another caller's data.
            var user = ConfigDBConnection.Query<Patients>("SELECT * FROM \"patients\" WHERE id = ? AND \"create\" = ?", id, CallerId())
                .FirstOrDefault();
            if (user == null)
            {
                return new NotFoundObjectResult("資料錯誤");
            }
            // These instance fields are the hand-off to the compose methods, which QuestPDF calls
            // with only a container. They must be set before Document.Create runs the layout
            // callbacks, or the header and statistics would read stale or null values.
            _User = user;
            _Request = request;
            // Only the first system_config row is used. Its Language picks the footer style below,
            // and its DateFormat and Unit are read by ComposeHeader and ComposeStatisticsSection.
            var config = ConfigDBConnection.Query<SystemConfig>("SELECT * FROM \"system_config\"").FirstOrDefault();
            _SysConfig = config;


            // The request's language drives every label read from
            // LanguageManager.Instance.Current, here and in both compose methods. The footer
            // style, however, is chosen from the stored config's Language, so the two can differ.
            languageManager.SetLanguage(request.Language);
            var lang = LanguageManager.Instance.Current;

            // Each SVG is measured first so the PNG is rendered at the SVG's own width and height.
            // The trend chart goes on page one and the distribution chart into the statistics
            // section.
            var chartSize = GetSvgDimensions(request.StrendChart);
            this._ChartImage = ConvertSvgToPng(request.StrendChart, chartSize.Item1, chartSize.Item2);
            var pieSize = GetSvgDimensions(request.DistributionChart);
            this._PieImage = ConvertSvgToPng(request.DistributionChart, pieSize.Item1, pieSize.Item2);
            // QuestPDF needs a license type set before GeneratePdf; this setting is static and
            // applies to the whole process, not just this document.
            QuestPDF.Settings.License = LicenseType.Community;
            using (var memoryStream = new MemoryStream())
            {
                // The two container.Page calls are separate page sets with identical size, margins
                // and default text. The first holds the header, trend chart and statistics. The
                // second repeats the header and holds the reading tables, which QuestPDF can flow
                // onto further physical pages.
                QuestPDF.Fluent.Document
                    .Create(container =>
                    {
                        container.Page(page =>
                        {
                            page.Size(PageSizes.A4); // 設置分頁尺寸
                            page.Margin(1, Unit.Centimetre); // 邊距
                            page.PageColor(Colors.White); // 設置顏色
                            page.DefaultTextStyle(x => x.FontSize(10)); // 預設字體大小

                            page.Content().PaddingVertical(10).Column(column =>
                            {
                                column.Item().Element(ComposeHeader); // 自定義方法
                                column.Item().PaddingTop(5).LineHorizontal(1).LineColor(Colors.Grey.Medium);
                                // This item has no content; its top padding only adds 60 points of
                                // space between the header rule and the chart.
                                column.Item().PaddingTop(60);
                                column.Item().PaddingTop(5).AlignMiddle().AlignCenter()
                                    .Image(_ChartImage, ImageScaling.FitArea); // 插入圖
                                // 統計數據
                                column.Item().PaddingTop(10).Element(ComposeStatisticsSection); 
                                column.Item().PaddingTop(10).LineHorizontal(1).LineColor(Colors.Grey.Medium);
                            });

                            // English gets the short "N of M" footer. Any other configured
                            // language builds the footer from localized words placed around the
                            // current page number and the total page count. The second page set
                            // repeats this same block.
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

                        container.Page(page =>
                        {
                            page.Size(PageSizes.A4); // 設置分頁尺寸
                            page.Margin(1, Unit.Centimetre); // 邊距
                            page.PageColor(Colors.White); // 設置顏色
                            page.DefaultTextStyle(x => x.FontSize(10)); // 預設字體大小

                            page.Content().PaddingVertical(10).Column(column =>
                            {
                                column.Item().Element(ComposeHeader); // 自定義方法
                                column.Item().PaddingTop(5).LineHorizontal(1).LineColor(Colors.Grey.Medium);

                                // 血糖數據表格
                                column.Item().PaddingTop(10).Row(row =>
                                {
                                    // 血糖數據分兩邊顯示
                                    var glucoseData = GetMeterData();
                                    // Readings are dealt into two lists so that each table page
                                    // shows a left and a right table side by side in equal-width
                                    // columns.
                                    var leftTableData = new List<PatientsMeterData>();
                                    var rightTableData = new List<PatientsMeterData>();

                                    for (var i = 0; i < glucoseData.Count; i++)
                                    {
                                        // Id is overwritten with a 1-based running number across
                                        // all readings, so table rows are numbered in output order
                                        // rather than by stored key.
                                        glucoseData[i].Id = i + 1;
                                        // The first block holds 72 readings with 36 per side,
                                        // while every later block holds 84 with 42 per side.
                                        if (i < 72)
                                        {
                                            if (i < 36)
                                            {
                                                leftTableData.Add(glucoseData[i]);
                                            }
                                            else
                                            {
                                                rightTableData.Add(glucoseData[i]);
                                            }
                                        }
                                        else
                                        {
                                            // After the first block, positions 0–41 of each block
                                            // of 84 go left and 42–83 go right. For example, i =
                                            // 100 gives 28, so left; i = 120 gives 48, so right; i
                                            // = 156 gives 84 % 84 = 0, which starts a new block on
                                            // the left. In the 1-based numbering the left list
                                            // holds 1–36, 73–114, 157–198 and the right list
                                            // 37–72, 115–156, and so on.
                                            var adjustedIndex = i - 72;
                                            var indexInPage = adjustedIndex % 84;

                                            if (indexInPage < 42)
                                            {
                                                leftTableData.Add(glucoseData[i]);
                                            }
                                            else
                                            {
                                                rightTableData.Add(glucoseData[i]);
                                            }
                                        }
                                    }

                                    // 左側表格
                                    row.RelativeItem(1).Element(container => ComposeTableWithData(container, leftTableData));

                                    // 右側表格
                                    row.RelativeItem(1).Element(container => ComposeTableWithData(container, rightTableData));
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
                // The generated bytes are returned as an application/pdf download named
                // diabetes_report.pdf. The stream is disposed when the using block ends.
                return File(memoryStream.ToArray(), "application/pdf", "diabetes_report.pdf");
            }
        }
        return new NotFoundObjectResult("資料錯誤");
    }

    /// <summary>
    /// Lays out the patient header used at the top of both page sets, from _User, _Request and
    /// _SysConfig. It first builds every display string, then places them in a grid of five rows.
    /// </summary>
    void ComposeHeader(IContainer container)
    {
        var lang = LanguageManager.Instance.Current;
        var age = CalculateAge(_User.BirthDate);
        var startTime = string.Empty;
        var endTime = string.Empty;
        var diabetesType = string.Empty;
        var queryDate = string.Empty;
        var birthDate = string.Empty;
        var tags = string.Empty;
        DateTime StartDate;
        DateTime EndDate;
        // "past" mode counts back QueryDays from the current time up to now. Any other mode parses
        // the request's StartDate and EndDate strings with DateTime.Parse, which throws on text it
        // cannot read.
        if (_Request.QueryMode == "past")
        {
            StartDate = DateTime.Now.AddDays(-_Request.QueryDays);
            EndDate = DateTime.Now;
        }
        else
        {
            StartDate = DateTime.Parse(_Request.StartDate);
            EndDate = DateTime.Parse(_Request.EndDate);
        }

        // "US" gives month-first dates and any other value gives day-first. The stored birth date
        // string is parsed and reformatted the same way, so all dates in the header share one
        // format.
        if (_SysConfig.DateFormat == "US")
        {
            startTime = StartDate.ToString("MM/dd/yyyy");
            endTime = EndDate.ToString("MM/dd/yyyy");
            queryDate = DateTime.Now.ToString("MM/dd/yyyy");
            birthDate = DateTime.Parse(_User.BirthDate).ToString("MM/dd/yyyy");
        }
        else
        {
            startTime = StartDate.ToString("dd/MM/yyyy");
            endTime = EndDate.ToString("dd/MM/yyyy");
            queryDate = DateTime.Now.ToString("dd/MM/yyyy");
            birthDate = DateTime.Parse(_User.BirthDate).ToString("dd/MM/yyyy");
        }

        // An unrecognized or missing IsDiabetic value shows the same label as "diabetic0".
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

        // Each known tag key becomes its localized label, and unknown keys map to null and are
        // filtered out before joining. For example, tags ["lunch_after", "other", "sleep"] give
        // the LunchAfter label, then " / ", then the SleepBeforce label. An empty tag list yields
        // an empty string.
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
                return null;
            })
            .Where(tag => tag != null));

        container.Row(row =>
        {
            row.RelativeItem().Column(col =>
            {
                col.Item().Row(r =>
                {
                    // The eight leading spaces indent the first column of each header row. The
                    // three cells share the row width equally at 3:3:3.
                    r.RelativeItem(3).Text("        " + lang.MedicalRecordNumber + "：" + _User.Case).Bold();
                    r.RelativeItem(3).Text(lang.TypesOfDiabetes + "：" + diabetesType).Bold();
                    r.RelativeItem(3).Text(lang.QueryDate + "：" + queryDate).Bold();
                });

                col.Item()
                    .PaddingTop(5)
                    .Row(r =>
                    {
                        r.RelativeItem(3).Text("        " + lang.Name + "：" + _User.Name);
                        r.RelativeItem(3).Text($"{lang.Height}：{_User.Height}{lang.HeightUnit}");
                        r.RelativeItem(3).Text($"{lang.DailyMeasurements}：{_User.MeasurementTimes}{lang.Times}");
                    });

                col.Item()
                    .PaddingTop(5)
                    .Row(r =>
                    {
                        r.RelativeItem(3).Text("        " + lang.Birthday + "：" + birthDate);
                        r.RelativeItem(3).Text($"{lang.Weight}：{_User.Weight}{lang.WeightUnit}");
                        r.RelativeItem(3).Text($"{lang.DailyExerciseTime}：{_User.ExerciseMinutes}{lang.Minute}");
                    });

                col.Item()
                    .PaddingTop(5)
                    .Row(r =>
                    {
                        // Weights 3:5:1 give the date-range cell 5/9 of the row, about 56%, and
                        // the empty last cell keeps a small gap at the right edge.
                        r.RelativeItem(3).Text("        " + lang.Age + "：" + age);
                        r.RelativeItem(5).Text($"{lang.QueryDateTimeRange}：{startTime} ~ {endTime}");
                        r.RelativeItem(1).Text("");
                    });


                col.Item()
                    .PaddingTop(5)
                    .Row(r =>
                    {
                        // This is the only cell in the row, so the tag list takes the full row
                        // width whatever its weight.
                        r.RelativeItem(2).Text("        " + lang.QueryRange + "：" + tags);
                    });
            });
        });
    }

    /// <summary>
    /// Renders three equal columns under the trend chart: summary statistics, target-range
    /// percentages, and the distribution image with its legend. All numbers are printed as sent in
    /// _Request.Statistics and _Request.Distribution, and nothing is recalculated here. The unit
    /// suffix on the average and standard deviation is the configured _SysConfig.Unit, not a value
    /// taken from the request.
    /// </summary>
    void ComposeStatisticsSection(IContainer container)
    {
        var lang = LanguageManager.Instance.Current;
        container.Column(column =>
        {
            column.Item().Row(row =>
            {
                row.RelativeItem(2).Column(col =>
                {
                    // The ?? "" fallback keeps a missing heading translation from passing null to
                    // Text.
                    col.Item().Text(lang.Statistics ?? "").Bold();
                    col.Item().PaddingTop(5).Text($"{lang.NumberOfDetections}：{_Request.Statistics.DetectionsCount}");
                    col.Item().PaddingTop(5)
                        .Text($"{lang.AverageNumberOfTestsPerDay}：{_Request.Statistics.DetectionsCountOfDay}");
                    col.Item().PaddingTop(5).Text($"{lang.AverageValue}：{_Request.Statistics.Average}  {_SysConfig.Unit}");
                    col.Item().PaddingTop(5)
                        .Text($"{lang.StandardDeviation}：{_Request.Statistics.StandardDeviation}  {_SysConfig.Unit}");
                    col.Item().PaddingTop(5).Text($"{lang.A1C}：{_Request.Statistics.A1C}%");
                });

                row.RelativeItem(2).Column(col =>
                {
                    col.Item().Text(lang.BloodSugarDistribution ?? "").Bold();
                    col.Item().PaddingTop(5).Text($"{lang.HighBloodSugarRatio}：{_Request.Distribution.Hight}%");
                    col.Item().PaddingTop(5).Text($"{lang.LowBloodSugarRatio}：{_Request.Distribution.Low}%");
                    col.Item().PaddingTop(5).Text($"{lang.WithinTargetRange}：{_Request.Distribution.Normal}%");
                });

                row.RelativeItem(2).Column(col =>
                {
                    col.Item().Text(lang.BloodGlucoseTestDistribution ?? "").Bold();
                    // The distribution image is fixed at 120 points tall and scaled to fit that
                    // area, so the legend row always sits at the same offset below it.
                    col.Item().PaddingTop(5).AlignMiddle().AlignCenter().Height(120).Image(this._PieImage, ImageScaling.FitArea);
                    col.Item().Row(r =>
                    {
                        r.RelativeItem(1).Column(c =>
                        {
                            c.Item().Row(legendRow =>
                            {
                                // The legend swatches are 10-point squares in 15-point slots.
                                // Their colours are fixed here and are not read from the image, so
                                // they match the chart only if its SVG also uses green for normal,
                                // red for high and blue for low.
                                legendRow.ConstantItem(15).Height(10).Width(10)
                                    .Background(Colors.Green.Medium);
                                legendRow.RelativeItem(1).PaddingLeft(5).Text(lang.NormalBloodSugar ?? "")
                                    .FontSize(8);
                                legendRow.ConstantItem(15).Height(10).Width(10).Background(Colors.Red.Medium);
                                legendRow.RelativeItem(1).PaddingLeft(5).Text(lang.HighBloodSugar ?? "")
                                    .FontSize(8);
                                legendRow.ConstantItem(15).Height(10).Width(10).Background(Colors.Blue.Medium);
                                legendRow.RelativeItem(1).PaddingLeft(5).Text(lang.LowBloodSugar ?? "")
                                    .FontSize(8);
                            });
                        });
                    });
                });
            });
        });
    }
}
