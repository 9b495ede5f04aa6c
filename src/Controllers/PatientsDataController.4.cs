/*
 * Builds a PDF report of one patient's blood-glucose readings and returns it as the HTTP response
 * body. The single action checks that the caller owns the patient and loads the system
 * configuration and the patient's user record. It then composes a QuestPDF page: the header shows
 * the print texts, the patient name and the export date, and the content table lists readings
 * picked by date range. Each reading is sorted into a meal or night slot by its time of day
 * against the user's own windows, kept only if that slot's tag was requested, converted to the
 * system unit and rated high, low or normal against that slot's limits. The PDF is written to a
 * uniquely named temporary file, read back into memory, deleted and sent as application/pdf, and
 * failures are logged and answered with status 500.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using TalvoDor.SmartGlyc.BasicUtlis;
using TalvoDor.SmartGlyc.Controllers;
using TalvoDor.SmartGlyc.Database;
using TalvoDor.SmartGlyc.Models.Database;
using TalvoDor.SmartGlyc.Models;
using Newtonsoft.Json.Linq;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using QuestPDF.Elements.Table;
using System.ComponentModel.Design;
using Newtonsoft.Json;
using System.Linq.Expressions;
using System.Linq;

namespace TalvoDor.SmartGlyc.Controllers
{
    [Authorize]

    public partial class PatientsDataController : ControllerBase
    {
        #region Admin
        /// <summary>
        /// 以指定的類型和持續時間查詢病患試紙數值
        /// </summary>
        /// <param name="queryMode">查詢類型(past=過去的紀錄查詢;custom=自定義時間查詢)</param>
        /// <param name="queryDays">要往前取幾天的紀錄</param>
        /// <param name="startDate">查詢的起始日期(queryModec=custom時需要,other=Null)</param>
        /// <param name="endDate">查詢的結束日期(queryModec=custom時需要,other=Null)</param>
        /// <param name="tags">要查詢的量測標籤陣列</param>
        /// <returns></returns>
        [Obsolete]
        [HttpGet("ByDateRange/{patientID}/{queryMode}/{queryDays}/{startDate}/{endDate}/{tags}")]
        public async Task<IActionResult> Get_PatientsData(string patientID, string queryMode, int queryDays, string startDate, string endDate, string tags,string unit_title = "mg/dL")
        {
            // OwnsPatient is checked before any database work; when it returns false the action
            // stops at once with 404 and a message, and no configuration or reading is loaded.
            if (!OwnsPatient(patientID))
            {
                return NotFound("找不到病患");
            }
            // Everything after the ownership check runs inside this try, including GeneratePdf, so
            // exceptions raised while the report is built or written are logged and answered with
            // status 500 instead of leaving the action. One such exception is a FormatException
            // from a malformed date or time string.
            try
            {
				// 初始化共用參數
				var _SysConfig = SQLiteUtlis.ConfigDBConnection.Table<SystemConfigData>().FirstOrDefault(a => a.Id == ServiceConfig.SYS_CONFIG_ID)??new SystemConfigData();
                // The configuration row read just above falls back to a new SystemConfigData when
                // no row has ServiceConfig.SYS_CONFIG_ID, so the report still builds from that
                // object's defaults. Only the first element of ParsePaper's tuple is used:
                // parse_size[0] is the page width and parse_size[1] the height, and the width also
                // picks between the wide and narrow column sets below.
                var (parse_size, _) = ConfigParser.ParsePaper(_SysConfig.DefaultPaperSize);
                // Tags arrive as one comma-separated path segment; each piece is later compared by
                // exact, case-sensitive element equality, so "lunch_after, sleep" with a space
                // yields " sleep", which matches no slot.
                string[] tags_value = tags.Split(",");
                var _PatientID = patientID;
                // Route values are gathered in _Request; its date strings are read only in custom
                // mode, while its tag array drives every slot filter in the loop below.
                var _Request = new { QueryMode = queryMode, QueryDays = queryDays, StartDate = startDate, EndDate = endDate, Tags = tags_value };
                // A missing user row gives a new UserData whose time windows and limits are then
                // used as they are. The document title and file name on the next line join
                // LastName and FirstName with no separator between them.
                var _User = SQLiteUtlis.ConfigDBConnection.Table<UserData>().FirstOrDefault(a => a.Id == patientID)??new UserData();

                // 創建 PDF 文件
                var document = SqliteFns.CreateProtectedPdfDocument(_User.LastName + _User.FirstName + "-血糖數據匯出文件", _User.LastName + _User.FirstName + "-血糖數據匯出文件.pdf", _SysConfig.Unit);
                // Page width and height from ParsePaper are each multiplied by 0.352777778 and
                // given to QuestPDF as millimetres, so a width of 200 becomes about 70.56 mm. Both
                // the page header and the content table are composed inside this one page
                // definition, with a semi-bold, 14 pt default text style in the microsoft jhenghei
                // family.
                document.Container(container =>
                {
                    // 添加頁面區域
                    container.Page(page =>
                    {
                        // 頁面大小
                        page.Size(parse_size[0] * 0.352777778M, parse_size[1] * 0.352777778M, Unit.Millimetre);
                        //圖標頁面
                        page.DefaultTextStyle(TextStyle.Default.SemiBold().FontFamily("microsoft jhenghei").FontSize(14));
                        // QuestPDF draws the page header on each generated page. It holds the
                        // PrintTop and PrintBottom texts rendered from HTML, followed by a summary
                        // table with a title row, the patient name, the export date and the
                        // measurement-type row.
                        page.Header().Table(async (table) =>
                        {
                            // Errors inside the header lambda are caught here, so a header failure
                            // never reaches the outer catch and the rest of the composition still
                            // runs. The HTML blocks get a width of 64 mm when the part of
                            // DefaultPaperSize before its first underscore is exactly "80MM",
                            // otherwise 144 mm. Line breaks in PrintBottom become <br/> tags so
                            // multi-line text keeps its lines.
                            try
                            {
                                //軟體名稱
                                await SqliteFns.Html_to_pdf_canvas("<span style='width:100%;font-size:18pt;color:#7A7A7A;'>" + _SysConfig.PrintTop + "</span>", "microsoft jhenghei", 14, _SysConfig.DefaultPaperSize.Split("_")[0] == "80MM" ? 64 : 144, Unit.Millimetre, table.Cell());
                                //公司資訊
                                await SqliteFns.Html_to_pdf_canvas("<span style='width:100%;font-size:14pt;color:#7A7A7A;'>" + _SysConfig.PrintBottom.Replace("\n", "<br/>") + "</span>", "microsoft jhenghei", 14, _SysConfig.DefaultPaperSize.Split("_")[0] == "80MM" ? 64 : 144, Unit.Millimetre, table.Cell().Background(Colors.White).BorderTop(1, Unit.Point).BorderColor(Colors.Black).AlignBottom());
                                // 添加邊框和列定義
                                table.ColumnsDefinition(columns =>
                                {
                                    // These eight columns match the content table's definition so
                                    // the summary and the data grid line up. A width value of at
                                    // least 80 selects the wider set; a width of 58 instead gives
                                    // fixed widths of 20, 40, 60, 20, 20, 20 and 30 points plus
                                    // one relative column.
                                    columns.ConstantColumn((parse_size[0] >= 80M) ? 30 : 20); // 餐次
                                    columns.ConstantColumn((parse_size[0] >= 80M) ? 60 : 40); // 資料編號
                                    columns.ConstantColumn((parse_size[0] >= 80M) ? 80 : 60); // 量測時間
                                    columns.ConstantColumn((parse_size[0] >= 80M) ? 40 : 20); // 量測數值
                                    columns.ConstantColumn((parse_size[0] >= 80M) ? 30 : 20); // 單位
                                    columns.ConstantColumn((parse_size[0] >= 80M) ? 40 : 20); // 血糖狀態
                                    columns.ConstantColumn((parse_size[0] >= 80M) ? 50 : 30); // 目標區間
                                    // The note column is the only relative one, so it takes
                                    // whatever width remains after the seven fixed columns; as the
                                    // sole relative column its weight of 120 or 70 does not change
                                    // its size.
                                    columns.RelativeColumn((parse_size[0] >= 80M) ? 120 : 70); // 備註
                                });
                                // 添加標題欄
                                table.Header(header =>
                                {
                                    //設定
                                    header.Cell().Padding(_SysConfig.PrinterConnType == "usb" ? 8 : 10).ColumnSpan(8).BorderTop(2, Unit.Point).BorderBottom(2, Unit.Point).BorderColor(Colors.Black).Text("資料概況");
                                    //姓名
                                    header.Cell().Padding(_SysConfig.PrinterConnType == "usb" ? 8 : 10).ColumnSpan(4).BorderBottom(1, Unit.Point).BorderColor(Colors.Black).Text("姓名 : " + $"{_User.LastName} {_User.FirstName}");
                                    //輸出日期
                                    header.Cell().Padding(_SysConfig.PrinterConnType == "usb" ? 8 : 10).ColumnSpan(4).BorderBottom(1, Unit.Point).BorderColor(Colors.Black).Text("輸出日期 : " + DateTime.Now.ToString((_SysConfig.DateFormat == "US") ? "MM/dd/yyyy" : "dd/MM/yyyy"));
                                    //Tag類型
                                    header.Cell().Padding(_SysConfig.PrinterConnType == "usb" ? 8 : 10).Row(row =>
                                    {
                                        // The title cell spans all eight columns and the name and
                                        // export date cells take four each, so this
                                        // measurement-type cell starts a fresh row and, having no
                                        // ColumnSpan, sits in one column. The export date uses
                                        // server local time as MM/dd/yyyy when DateFormat is "US",
                                        // else dd/MM/yyyy, and every header cell is padded 8 when
                                        // PrinterConnType is "usb", otherwise 10.
                                        row.RelativeItem(60).AlignMiddle().AlignLeft().Text("測量類型 : ");
                                        // The label takes relative weight 60 against the nested
                                        // table's default weight of 1, so the label gets 60/61 of
                                        // this row's width and the tag table the rest.
                                        row.RelativeItem().Table(tag_table =>
                                        {
                                            // The nested tag table defines 24 fixed columns: a
                                            // leading 20-point column followed by repeating groups
                                            // of 30, 55 and 10 points, with the last group ending
                                            // after its 55.
                                            tag_table.ColumnsDefinition(col =>
                                            {
                                                col.ConstantColumn(20);
                                                col.ConstantColumn(30);
                                                col.ConstantColumn(55);
                                                col.ConstantColumn(10);
                                                col.ConstantColumn(30);
                                                col.ConstantColumn(55);
                                                col.ConstantColumn(10);
                                                col.ConstantColumn(30);
                                                col.ConstantColumn(55);
                                                col.ConstantColumn(10);
                                                col.ConstantColumn(30);
                                                col.ConstantColumn(55);
                                                col.ConstantColumn(10);
                                                col.ConstantColumn(30);
                                                col.ConstantColumn(55);
                                                col.ConstantColumn(10);
                                                col.ConstantColumn(30);
                                                col.ConstantColumn(55);
                                                col.ConstantColumn(10);
                                                col.ConstantColumn(30);
                                                col.ConstantColumn(55);
                                                col.ConstantColumn(10);
                                                col.ConstantColumn(30);
                                                col.ConstantColumn(55);
                                            });
                                        });
                                        
                                    });
                                });
                            }
                            catch(Exception ex)
                            {
                                // The exception is logged with its stack trace and swallowed, so
                                // the PDF is still produced with whatever the header had composed
                                // before the failure.
                                LogManager.Error(ex.Message + "\n" + ex.StackTrace);
                            }
                        });

                        page.Content().Table(table =>
                        {
                            // Same widths as the header summary table; the column order is number,
                            // time, value, unit, slot label, status, target range and note.
                            table.ColumnsDefinition(columns =>
                            {
                                columns.ConstantColumn((parse_size[0] >= 80M) ? 30 : 20); // 餐次
                                columns.ConstantColumn((parse_size[0] >= 80M) ? 60 : 40); // 資料編號
                                columns.ConstantColumn((parse_size[0] >= 80M) ? 80 : 60); // 量測時間
                                columns.ConstantColumn((parse_size[0] >= 80M) ? 40 : 20); // 量測數值
                                columns.ConstantColumn((parse_size[0] >= 80M) ? 30 : 20); // 單位
                                columns.ConstantColumn((parse_size[0] >= 80M) ? 40 : 20); // 血糖狀態
                                columns.ConstantColumn((parse_size[0] >= 80M) ? 50 : 30); // 目標區間
                                columns.RelativeColumn((parse_size[0] >= 80M) ? 120 : 70); // 備註
                            });
                            // 添加標題欄
                            table.Header(header =>
                            {
                                // Header labels come from lang and, as a QuestPDF table header,
                                // repeat at the top of the table on each page. Cells fill left to
                                // right and wrap after eight, so each reading has to add exactly
                                // eight cells in this order for its values to stay under the right
                                // headings.
                                header.Cell().Padding(5).Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Text(lang.Number);
                                header.Cell().Padding(5).Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Text(lang.DateTime);
                                header.Cell().Padding(5).Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Text(lang.BloodSugarValue);
                                header.Cell().Padding(5).Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Text(lang.Unit);
                                header.Cell().Padding(5).Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Text(lang.Flag);
                                header.Cell().Padding(5).Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Text(lang.Status);
                                header.Cell().Padding(5).Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Text(lang.Settings);
                                header.Cell().Padding(5).Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Text(lang.Note);
                            });
                            // 填充表格数据
                            List<PatientsMeterData> src = new List<PatientsMeterData>();
                            List<PatientsMeterData> src2 = new List<PatientsMeterData>();
                            // Any queryMode other than exactly "past" is handled as a custom
                            // range, so startDate and endDate must then parse as dates; in past
                            // mode both strings are ignored.
                            if (queryMode == "past")
                            {
                                // The past window runs from the calendar day queryDays before now
                                // through today, both ends inclusive because SQL BETWEEN is
                                // inclusive. So queryDays 7 covers eight calendar days and 0
                                // covers only today, while a negative value puts the start after
                                // the end and no rows match.
                                var _d1 = DateTime.Now.AddDays(-queryDays);
                                var _d2 = DateTime.Now;
                                // Dates become comparable integers as year*10000 + month*100 +
                                // day, so day 5 of month 3 adds 305 to year*10000. Because month
                                // and day stay below 100, integer order follows calendar order,
                                // and the SQL builds the same expression from the year, month and
                                // day columns.
                                int startDateInt = _d1.Year * 10000 + _d1.Month * 100 + _d1.Day;
                                int endDateInt = _d2.Year * 10000 + _d2.Month * 100 + _d2.Day;
                                // Values are bound through ? placeholders in the order start, end,
                                // patient. The query has no ORDER BY, so rows appear in whatever
                                // order SQLite returns them and the report follows that order.
                                src = SQLiteUtlis.ConfigDBConnection.Query<PatientsMeterData>($"SELECT * FROM patients_meter_data WHERE (year * 10000 + month * 100 + day) BETWEEN ? AND ? AND \"patient\" =?", startDateInt, endDateInt, _PatientID);
                            }
                            else
                            {
                                // DateTime.Parse reads the strings with the server's current
                                // culture, so the meaning of a day/month pair depends on that
                                // culture, and a string it cannot read throws FormatException.
                                var _d1 = DateTime.Parse(_Request.StartDate);
                                var _d2 = DateTime.Parse(_Request.EndDate);
                                TimeSpan dateDiff = _d2-_d1;
                                // Only the calendar day of each bound is kept, so any time of day
                                // inside the custom strings is dropped and the end date's whole
                                // day is included.
                                int startDateInt = _d1.Year * 10000 + _d1.Month * 100 + _d1.Day;
                                int endDateInt = _d2.Year * 10000 + _d2.Month * 100 + _d2.Day;
                                src = SQLiteUtlis.ConfigDBConnection.Query<PatientsMeterData>($"SELECT * FROM patients_meter_data WHERE (year * 10000 + month * 100 + day) BETWEEN ? AND ? AND \"patient\" =?", startDateInt, endDateInt, _PatientID);
                            }
                            // Each reading is classified by time of day in a fixed order:
                            // breakfast before, breakfast after, lunch before, lunch after, dinner
                            // before, dinner after, night, then unclassified. The first window
                            // that matches decides the slot. If that slot's tag was not requested,
                            // continue skips the reading, and it is never tested against later
                            // windows even where they overlap.
                            foreach (var _item in src)
                            {
                                // Hour and minute are joined as zero-padded text and parsed into
                                // an HHmm integer, so hour 7, minute 5 gives "0705" and then 705.
                                // The user's "HH:mm" bounds lose their colon the same way, so
                                // "06:30" to "09:00" becomes 630 to 900 and 705 falls inside, both
                                // bounds inclusive. A bound that is not all digits once the colon
                                // is gone makes int.Parse throw.
                                if (int.Parse(_item.Houre.ToString("00") + _item.Minute.ToString("00")) >= int.Parse(_User.BreakfastBeforeStartTime.Replace(":", "")) && int.Parse(_item.Houre.ToString("00") + _item.Minute.ToString("00")) <= int.Parse(_User.BreakfastBeforeEndTime.Replace(":", "")))
                                {
                                    // The tag is matched by exact text, so the request must send
                                    // "breakfast_beforce" spelled as here for breakfast-before
                                    // readings to print.
                                    if (!_Request.Tags.Contains("breakfast_beforce"))
                                        continue;
                                    // First of the row's eight cells: the reading's Id turned into
                                    // text.
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_item.Id + "");
                                    var _fmt1 = "";
                                    // DateFormat "US" prints month/day/year; any other value,
                                    // including an unset one, prints day/month/year. A reading at
                                    // 14:07 on day 5 of month 3 prints "03/05/<year> 14:07" in US
                                    // form and "05/03/<year> 14:07" otherwise, with the year
                                    // unpadded.
                                    if (_SysConfig.DateFormat == "US")
                                    {
                                        _fmt1 = _item.Month.ToString("00") + "/" +
                                            _item.Day.ToString("00") + "/" +
                                            _item.Year + " " +
                                            _item.Houre.ToString("00") + ":" +
                                            _item.Minute.ToString("00");
                                    }
                                    else
                                    {
                                        _fmt1 = _item.Day.ToString("00") + "/" +
                                            _item.Month.ToString("00") + "/" +
                                            _item.Year + " " +
                                            _item.Houre.ToString("00") + ":" +
                                            _item.Minute.ToString("00");
                                    }
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_fmt1);
                                    // The stored Value is text and goes through double.Parse
                                    // before UnitConverter.Converter receives the system unit, the
                                    // reading's own unit and that number. The converted result is
                                    // what the row prints.
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(UnitConverter.Converter(_SysConfig.Unit, _item.Unit, double.Parse(_item.Value)).ToString());
                                    // The unit cell always shows the configured system unit rather
                                    // than the reading's own unit, since the value beside it has
                                    // already been converted.
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_SysConfig.Unit);
                                    //血糖狀態
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(lang.BreakfastBeforce);
                                    //區間
                                    if (double.TryParse(UnitConverter.Converter(_SysConfig.Unit, _item.Unit, double.Parse((_item.Value))).ToString(), out double range))
                                    {
                                        // The conversion is repeated from the same inputs, so the
                                        // rating uses the same number the row prints. Above
                                        // BreakfastBeforeMaxLimit is high (red), below
                                        // BreakfastBeforeMinLimit is low (blue), and min through
                                        // max inclusive is normal (green): with limits 70 and 130,
                                        // a value of 130 is normal and 130.1 is high.
                                        if (range > _User.BreakfastBeforeMaxLimit)
                                        {
                                            table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Red.Lighten4).Padding(5).Text(lang.HighBloodSugar);
                                        }
                                        else if (range < _User.BreakfastBeforeMinLimit)
                                        {
                                            table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Blue.Lighten4).Padding(5).Text(lang.LowBloodSugar);
                                        }
                                        else
                                        {
                                            table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4).Padding(5).Text(lang.NormalBloodSugar);
                                        }
                                        // The range cell shows the limits as "min~max", such as
                                        // "70~130", so a reader can see which band produced the
                                        // status next to it.
                                        table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_User.BreakfastBeforeMinLimit + "~" + _User.BreakfastBeforeMaxLimit);
                                    }
                                    else
                                    {
                                        table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4).Padding(5).Text("");
                                    }
                                    //備註
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_item.Note);
                                }
                                else if (int.Parse(_item.Houre.ToString("00") + _item.Minute.ToString("00")) >= int.Parse(_User.BreakfastAfterStartTime.Replace(":", "")) && int.Parse(_item.Houre.ToString("00") + _item.Minute.ToString("00")) <= int.Parse(_User.BreakfastAfterEndTime.Replace(":", "")))
                                {
                                    // Reached only when the reading lies outside the
                                    // breakfast-before window; the tag must be exactly
                                    // "breakfast_after" or the reading is skipped without trying
                                    // the lunch or dinner windows.
                                    if (!_Request.Tags.Contains("breakfast_after"))
                                        continue;
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_item.Id + "");
                                    var _fmt1 = "";
                                    if (_SysConfig.DateFormat == "US")
                                    {
                                        _fmt1 = _item.Month.ToString("00") + "/" +
                                            _item.Day.ToString("00") + "/" +
                                            _item.Year + " " +
                                            _item.Houre.ToString("00") + ":" +
                                            _item.Minute.ToString("00");
                                    }
                                    else
                                    {
                                        _fmt1 = _item.Day.ToString("00") + "/" +
                                            _item.Month.ToString("00") + "/" +
                                            _item.Year + " " +
                                            _item.Houre.ToString("00") + ":" +
                                            _item.Minute.ToString("00");
                                    }
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_fmt1);
                                    //量測數值
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(UnitConverter.Converter(_SysConfig.Unit, _item.Unit, double.Parse(_item.Value)).ToString());
                                    // As in every slot, the printed value is already converted, so
                                    // this cell names the system unit.
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_SysConfig.Unit);
                                    //血糖狀態
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(lang.BreakfastAfter);
                                    //區間
                                    if (double.TryParse(UnitConverter.Converter(_SysConfig.Unit, _item.Unit, double.Parse(_item.Value)).ToString(), out double range))
                                    {
                                        // Breakfast-after readings are rated on
                                        // BreakfastAfterMinLimit and BreakfastAfterMaxLimit; with
                                        // limits 80 and 180, a value of 79.9 is low and 180 is
                                        // still normal.
                                        if (range > _User.BreakfastAfterMaxLimit)
                                        {
                                            table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Red.Lighten4).Padding(5).Text(lang.HighBloodSugar);
                                        }
                                        else if (range < _User.BreakfastAfterMinLimit)
                                        {
                                            table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Blue.Lighten4).Padding(5).Text(lang.LowBloodSugar);
                                        }
                                        else
                                        {
                                            table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4).Padding(5).Text(lang.NormalBloodSugar);
                                        }
                                        table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_User.BreakfastAfterMinLimit + "~" + _User.BreakfastAfterMaxLimit);
                                    }
                                    else
                                    {
                                        table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4).Padding(5).Text("");
                                    }
                                    //備註
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_item.Note);
                                }
                                else if (int.Parse(_item.Houre.ToString("00") + _item.Minute.ToString("00")) >= int.Parse(_User.LunchBeforeStartTime.Replace(":", "")) && int.Parse(_item.Houre.ToString("00") + _item.Minute.ToString("00")) <= int.Parse(_User.LunchBeforeEndTime.Replace(":", "")))
                                {
                                    // Lunch-before is tested only after both breakfast windows
                                    // miss. If breakfast-after ends at 10:00 and lunch-before
                                    // starts at 11:00, a reading at 10:30 (1030) misses all three
                                    // windows and goes on to the later checks.
                                    if (!_Request.Tags.Contains("lunch_beforce"))
                                        continue;
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_item.Id + "");
                                    //測量時間
                                    var _fmt1 = "";
                                    if (_SysConfig.DateFormat == "US")
                                    {
                                        _fmt1 = _item.Month.ToString("00") + "/" +
                                            _item.Day.ToString("00") + "/" +
                                            _item.Year + " " +
                                            _item.Houre.ToString("00") + ":" +
                                            _item.Minute.ToString("00");
                                    }
                                    else
                                    {
                                        _fmt1 = _item.Day.ToString("00") + "/" +
                                            _item.Month.ToString("00") + "/" +
                                            _item.Year + " " +
                                            _item.Houre.ToString("00") + ":" +
                                            _item.Minute.ToString("00");
                                    }
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_fmt1);
                                    //量測數值
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(UnitConverter.Converter(_SysConfig.Unit, _item.Unit, double.Parse(_item.Value)).ToString());
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_SysConfig.Unit);
                                    //血糖狀態
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(lang.LunchBeforce);
                                    //區間
                                    if (double.TryParse(UnitConverter.Converter(_SysConfig.Unit, _item.Unit, double.Parse(_item.Value)).ToString(), out double range))
                                    {
                                        // Rated on LunchBeforeMinLimit and LunchBeforeMaxLimit
                                        // with the same inclusive normal band; the slot label
                                        // printed above is lang.LunchBeforce.
                                        if (range > _User.LunchBeforeMaxLimit)
                                        {
                                            table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Red.Lighten4).Padding(5).Text(lang.HighBloodSugar);
                                        }
                                        else if (range < _User.LunchBeforeMinLimit)
                                        {
                                            table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Blue.Lighten4).Padding(5).Text(lang.LowBloodSugar);
                                        }
                                        else
                                        {
                                            table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4).Padding(5).Text(lang.NormalBloodSugar);
                                        }
                                        table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_User.LunchBeforeMinLimit + "~" + _User.LunchBeforeMaxLimit);
                                    }
                                    else
                                    {
                                        table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4).Padding(5).Text("");
                                    }
                                    //備註
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_item.Note);

                                }
                                else if (int.Parse(_item.Houre.ToString("00") + _item.Minute.ToString("00")) >= int.Parse(_User.LunchAfterStartTime.Replace(":", "")) && int.Parse(_item.Houre.ToString("00") + _item.Minute.ToString("00")) <= int.Parse(_User.LunchAfterEndTime.Replace(":", "")))
                                {
                                    // Lunch-after is reached once breakfast and lunch-before
                                    // windows have all missed; the request needs the exact tag
                                    // "lunch_after" for these rows.
                                    if (!_Request.Tags.Contains("lunch_after"))
                                        continue;
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_item.Id + "");
                                    //測量時間
                                    var _fmt1 = "";
                                    if (_SysConfig.DateFormat == "US")
                                    {
                                        _fmt1 = _item.Month.ToString("00") + "/" +
                                            _item.Day.ToString("00") + "/" +
                                            _item.Year + " " +
                                            _item.Houre.ToString("00") + ":" +
                                            _item.Minute.ToString("00");
                                    }
                                    else
                                    {
                                        _fmt1 = _item.Day.ToString("00") + "/" +
                                            _item.Month.ToString("00") + "/" +
                                            _item.Year + " " +
                                            _item.Houre.ToString("00") + ":" +
                                            _item.Minute.ToString("00");
                                    }
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_fmt1);
                                    //量測數值
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(UnitConverter.Converter(_SysConfig.Unit, _item.Unit, double.Parse(_item.Value)).ToString());
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_SysConfig.Unit);
                                    //血糖狀態
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(lang.LunchAfter);
                                    //區間
                                    if (double.TryParse(UnitConverter.Converter(_SysConfig.Unit, _item.Unit, double.Parse(_item.Value)).ToString(), out double range))
                                    {
                                        // Lunch-after readings use LunchAfterMinLimit and
                                        // LunchAfterMaxLimit; a value exactly equal to either
                                        // limit counts as normal.
                                        if (range > _User.LunchAfterMaxLimit)
                                        {
                                            table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Red.Lighten4).Padding(5).Text(lang.HighBloodSugar);
                                        }
                                        else if (range < _User.LunchAfterMinLimit)
                                        {
                                            table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Blue.Lighten4).Padding(5).Text(lang.LowBloodSugar);
                                        }
                                        else
                                        {
                                            table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4).Padding(5).Text(lang.NormalBloodSugar);
                                        }
                                        table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_User.LunchAfterMinLimit + "~" + _User.LunchAfterMaxLimit);
                                    }
                                    else
                                    {
                                        table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4).Padding(5).Text("");
                                    }
                                    //備註
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_item.Note);
                                }
                                else if (int.Parse(_item.Houre.ToString("00") + _item.Minute.ToString("00")) >= int.Parse(_User.DinnerBeforeStartTime.Replace(":", "")) && int.Parse(_item.Houre.ToString("00") + _item.Minute.ToString("00")) <= int.Parse(_User.DinnerBeforeEndTime.Replace(":", "")))
                                {
                                    // Dinner-before is tested after all breakfast and lunch
                                    // windows miss, and needs the exact tag "dinner_beforce" to
                                    // print.
                                    if (!_Request.Tags.Contains("dinner_beforce"))
                                        continue;
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_item.Id + "");
                                    //測量時間
                                    var _fmt1 = "";
                                    if (_SysConfig.DateFormat == "US")
                                    {
                                        _fmt1 = _item.Month.ToString("00") + "/" +
                                            _item.Day.ToString("00") + "/" +
                                            _item.Year + " " +
                                            _item.Houre.ToString("00") + ":" +
                                            _item.Minute.ToString("00");
                                    }
                                    else
                                    {
                                        _fmt1 = _item.Day.ToString("00") + "/" +
                                            _item.Month.ToString("00") + "/" +
                                            _item.Year + " " +
                                            _item.Houre.ToString("00") + ":" +
                                            _item.Minute.ToString("00");
                                    }
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_fmt1);
                                    //量測數值
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(UnitConverter.Converter(_SysConfig.Unit, _item.Unit, double.Parse(_item.Value)).ToString());
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_SysConfig.Unit);
                                    //血糖狀態
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(lang.DinnerBeforce);
                                    //區間
                                    if (double.TryParse(UnitConverter.Converter(_SysConfig.Unit, _item.Unit, double.Parse(_item.Value)).ToString(), out double range))
                                    {
                                        // Rated on DinnerBeforeMinLimit and DinnerBeforeMaxLimit;
                                        // the range cell after the status repeats these two limits
                                        // as "min~max".
                                        if (range > _User.DinnerBeforeMaxLimit)
                                        {
                                            table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Red.Lighten4).Padding(5).Text(lang.HighBloodSugar);
                                        }
                                        else if (range < _User.DinnerBeforeMinLimit)
                                        {
                                            table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Blue.Lighten4).Padding(5).Text(lang.LowBloodSugar);
                                        }
                                        else
                                        {
                                            table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4).Padding(5).Text(lang.NormalBloodSugar);
                                        }
                                        table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_User.DinnerBeforeMinLimit + "~" + _User.DinnerBeforeMaxLimit);
                                    }
                                    else
                                    {
                                        table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4).Padding(5).Text("");
                                    }
                                    //備註
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_item.Note);


                                }
                                else if (int.Parse(_item.Houre.ToString("00") + _item.Minute.ToString("00")) >= int.Parse(_User.DinnerAfterStartTime.Replace(":", "")) && int.Parse(_item.Houre.ToString("00") + _item.Minute.ToString("00")) <= int.Parse(_User.DinnerAfterEndTime.Replace(":", "")))
                                {
                                    // Dinner-after is the last inline window check; its rows print
                                    // only with the exact tag "dinner_after".
                                    if (!_Request.Tags.Contains("dinner_after"))
                                        continue;
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_item.Id + "");
                                    //測量時間
                                    var _fmt1 = "";
                                    if (_SysConfig.DateFormat == "US")
                                    {
                                        _fmt1 = _item.Month.ToString("00") + "/" +
                                            _item.Day.ToString("00") + "/" +
                                            _item.Year + " " +
                                            _item.Houre.ToString("00") + ":" +
                                            _item.Minute.ToString("00");
                                    }
                                    else
                                    {
                                        _fmt1 = _item.Day.ToString("00") + "/" +
                                            _item.Month.ToString("00") + "/" +
                                            _item.Year + " " +
                                            _item.Houre.ToString("00") + ":" +
                                            _item.Minute.ToString("00");
                                    }
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_fmt1);
                                    //量測數值
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(UnitConverter.Converter(_SysConfig.Unit, _item.Unit, double.Parse(_item.Value)).ToString());
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_SysConfig.Unit);
                                    //血糖狀態
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(lang.DinnerAfter);
                                    //區間
                                    if (double.TryParse(UnitConverter.Converter(_SysConfig.Unit, _item.Unit, double.Parse(_item.Value)).ToString(), out double range))
                                    {
                                        // Dinner-after readings use DinnerAfterMinLimit and
                                        // DinnerAfterMaxLimit with the same high, low and normal
                                        // colours as the other slots.
                                        if (range > _User.DinnerAfterMaxLimit)
                                        {
                                            table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Red.Lighten4).Padding(5).Text(lang.HighBloodSugar);
                                        }
                                        else if (range < _User.DinnerAfterMinLimit)
                                        {
                                            table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Blue.Lighten4).Padding(5).Text(lang.LowBloodSugar);
                                        }
                                        else
                                        {
                                            table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4).Padding(5).Text(lang.NormalBloodSugar);
                                        }
                                        table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_User.DinnerAfterMinLimit + "~" + _User.DinnerAfterMaxLimit);
                                    }
                                    else
                                    {
                                        table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4).Padding(5).Text("");
                                    }
                                    //備註
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_item.Note);
                                }
                                else if (TimeSlot.Contains(int.Parse(_item.Houre.ToString("00") + _item.Minute.ToString("00")), _User.NightStartTime, _User.NightEndTime))
                                {
                                    // The night slot is tried only after all six meal windows
                                    // miss. TimeSlot.Contains makes the decision, receiving the
                                    // HHmm integer and the user's NightStartTime and NightEndTime
                                    // strings as they are, instead of the inline colon-stripped
                                    // comparison the meal slots use. Its rows need the tag
                                    // "sleep".
                                    if (!_Request.Tags.Contains("sleep"))
                                        continue;
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_item.Id + "");
                                    //測量時間
                                    var _fmt1 = "";
                                    if (_SysConfig.DateFormat == "US")
                                    {
                                        _fmt1 = _item.Month.ToString("00") + "/" +
                                            _item.Day.ToString("00") + "/" +
                                            _item.Year + " " +
                                            _item.Houre.ToString("00") + ":" +
                                            _item.Minute.ToString("00");
                                    }
                                    else
                                    {
                                        _fmt1 = _item.Day.ToString("00") + "/" +
                                            _item.Month.ToString("00") + "/" +
                                            _item.Year + " " +
                                            _item.Houre.ToString("00") + ":" +
                                            _item.Minute.ToString("00");
                                    }
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_fmt1);
                                    //量測數值
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(UnitConverter.Converter(_SysConfig.Unit, _item.Unit, double.Parse(_item.Value)).ToString());
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_SysConfig.Unit);
                                    //血糖狀態
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(lang.SleepBeforce);
                                    //區間
                                    if (double.TryParse(UnitConverter.Converter(_SysConfig.Unit, _item.Unit, double.Parse(_item.Value)).ToString(), out double range))
                                    {
                                        // Night readings are rated on NightMinLimit and
                                        // NightMaxLimit, and the slot label printed for them is
                                        // lang.SleepBeforce.
                                        if (range > _User.NightMaxLimit)
                                        {
                                            table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Red.Lighten4).Padding(5).Text(lang.HighBloodSugar);
                                        }
                                        else if (range < _User.NightMinLimit)
                                        {
                                            table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Blue.Lighten4).Padding(5).Text(lang.LowBloodSugar);
                                        }
                                        else
                                        {
                                            table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4).Padding(5).Text(lang.NormalBloodSugar);
                                        }
                                        table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_User.NightMinLimit + "~" + _User.NightMaxLimit);
                                    }
                                    else
                                    {
                                        table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4).Padding(5).Text("");
                                    }
                                    //備註
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_item.Note);
                                }
                                else if (_Request.Tags.Contains("no_flag"))
                                {
                                    // Reached only for a reading that fits no window while
                                    // "no_flag" is among the tags; a reading that fits no window
                                    // without that tag falls through the whole chain and adds no
                                    // cells.
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_item.Id + "");
                                    //測量時間
                                    var _fmt1 = "";
                                    if (_SysConfig.DateFormat == "US")
                                    {
                                        _fmt1 = _item.Month.ToString("00") + "/" +
                                            _item.Day.ToString("00") + "/" +
                                            _item.Year + " " +
                                            _item.Houre.ToString("00") + ":" +
                                            _item.Minute.ToString("00");
                                    }
                                    else
                                    {
                                        _fmt1 = _item.Day.ToString("00") + "/" +
                                            _item.Month.ToString("00") + "/" +
                                            _item.Year + " " +
                                            _item.Houre.ToString("00") + ":" +
                                            _item.Minute.ToString("00");
                                    }
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_fmt1);
                                    //量測數值
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(UnitConverter.Converter(_SysConfig.Unit, _item.Unit, double.Parse(_item.Value)).ToString());
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_SysConfig.Unit);
                                    //血糖狀態
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(lang.NoFlag);
                                    //區間
                                    if (double.TryParse(UnitConverter.Converter(_SysConfig.Unit, _item.Unit, double.Parse(_item.Value)).ToString(), out double range))
                                    {
                                        // Unclassified readings are rated on OverRangeMinLimit and
                                        // OverRangeMaxLimit with the same inclusive normal band,
                                        // and their slot label is lang.NoFlag.
                                        if (range > _User.OverRangeMaxLimit)
                                        {
                                            table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Red.Lighten4).Padding(5).Text(lang.HighBloodSugar);
                                        }
                                        else if (range < _User.OverRangeMinLimit)
                                        {
                                            table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Blue.Lighten4).Padding(5).Text(lang.LowBloodSugar);
                                        }
                                        else
                                        {
                                            table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4).Padding(5).Text(lang.NormalBloodSugar);
                                        }
                                        table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_User.OverRangeMinLimit + "~" + _User.OverRangeMaxLimit);
                                    }
                                    else
                                    {
                                        table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4).Padding(5).Text("");
                                    }
                                    //備註
                                    table.Cell().Border(1, Unit.Point).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(_item.Note);
                                }
                            }
                        });
                    });
                });
                
                // The path is the current directory, then ServiceConfig.documentPath, then a new
                // GUID and ".pdf", joined as plain strings with no separator added, so
                // documentPath has to carry its own separators. The GUID keeps concurrent exports
                // from writing to the same file.
                var temp_file = $"{Directory.GetCurrentDirectory()}{ServiceConfig.documentPath}" + Guid.NewGuid() + ".pdf";
                //文檔存放
                document.GeneratePdf(temp_file);
                // GeneratePdf on the line above writes the file; the action then waits three
                // seconds before reading it back, which adds that time to every export.
                await Task.Delay(3000);
                // The whole PDF is read into memory and the temporary file is deleted before the
                // response is built, so the returned content no longer depends on the file.
                var file_content = System.IO.File.ReadAllBytes(temp_file);
                System.IO.File.Delete(temp_file);
                // ControllerBase.File sends the bytes with content type application/pdf and no
                // download file name.
                return File(file_content!, "application/pdf");
            }
            catch (Exception ex)
            {
                // Message and stack trace are both logged, but the 500 body carries only
                // ex.Message, inside a ValidateErrorResponse tagged "ERROR".
                LogManager.Error(ex.Message + "\n" + ex.StackTrace);
                return StatusCode(500, new ValidateErrorResponse("ERROR", new List<string> { ex.Message }));
            }
        } 
        #endregion
    }
}
