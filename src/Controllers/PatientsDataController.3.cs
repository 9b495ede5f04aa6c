/*
 * Reads one patient's glucose meter records from the SQLite store, filters and labels them by the
 * user's meal and sleep time windows, and lays them out as QuestPDF tables for a report. It also
 * turns SVG markup into PNG bytes, works out an SVG's pixel size, and formats an age from a birth
 * date. Three JWT-protected endpoints add, edit and delete single meter records. The report
 * methods share the controller fields _Request, _User and _PatientID, which must already be set
 * when ComposeDataTable runs, because it calls GetMeterData from inside its table builder.
 */
using Svg.Skia;
using SkiaSharp;
using TalvoDor.SmartGlyc.BasicUtlis;
using TalvoDor.SmartGlyc.Database.SQLiteUtlis;
using TalvoDor.SmartGlyc.Models.Database;
using TalvoDor.SmartGlyc.Models.FontEnd;
using TalvoDor.SmartGlyc.Language;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Microsoft.AspNetCore.Authorization;

namespace TalvoDor.SmartGlyc.Controllers
{
    // ---------------------------------------------
    // Patients Control
    // ---------------------------------------------

    public partial class PatientsDataController : ControllerBase
    {
        /// <summary>
        /// Gets the meter records for _PatientID in the date range given by _Request, then keeps
        /// only those whose time-of-day window is among the requested tags. Dates are compared as
        /// yyyymmdd integers inside SQL, so the time of day of the range ends plays no part.
        /// </summary>
        private List<PatientsMeterData> GetMeterData()
        {

            List<PatientsMeterData> Data = new List<PatientsMeterData>();

            // 過去幾天內容
            if (_Request.QueryMode == "past")
            {

                // 設定時間
                DateTime Now = DateTime.Now;
                // In "past" mode the range runs from QueryDays before now up to today. BETWEEN is
                // inclusive, so QueryDays = 7 covers eight calendar days, today included.
                DateTime Before = DateTime.Now.AddDays(-_Request.QueryDays);

                // 計算日期
                var StartDateInt = Before.Year * 10000 + Before.Month * 100 + Before.Day;
                // Packs a date into one sortable integer. Month 3, day 5 of year Y gives Y*10000 +
                // 305, so whole dates compare in calendar order in the same way as the year*10000
                // + month*100 + day expression in the query.
                var EndDateInt = Now.Year * 10000 + Now.Month * 100 + Now.Day;

                // 查詢病患資料
                Data = ConfigDBConnection.Query<PatientsMeterData>("SELECT * FROM patients_meter_data WHERE (year * 10000 + month * 100 + day) BETWEEN ? AND ? AND \"patient\" = ?", StartDateInt, EndDateInt, this._PatientID);

            }
            // 取得範圍之間的資料
            else
            {

                // 取得起始結束時間
                DateTime StartDate = DateTime.Parse(_Request.StartDate);
                // Any other mode reads explicit start and end strings. DateTime.Parse throws on
                // text it cannot read, so a bad StartDate or EndDate ends the request with an
                // exception.
                DateTime EndDate = DateTime.Parse(_Request.EndDate);

                // 計算時間
                TimeSpan PastTime = EndDate - StartDate;

                // 計算日期
                var StartDateInt = StartDate.Year * 10000 + StartDate.Month * 100 + StartDate.Day;
                // Only the date parts are used, so an EndDate carrying a time still includes every
                // record on that day.
                var EndDateInt = EndDate.Year * 10000 + EndDate.Month * 100 + EndDate.Day;

                // 查詢病患資料
                Data = ConfigDBConnection.Query<PatientsMeterData>("SELECT * FROM patients_meter_data WHERE (year * 10000 + month * 100 + day) BETWEEN ? AND ? AND \"patient\" = ?", StartDateInt, EndDateInt, this._PatientID);

            }

            // Filtering keeps the database order and only drops records. No sorting is done here.
            var SortData = new List<PatientsMeterData>();

            // 判斷標籤
            foreach (var item in Data)
            {

                // Turns hour and minute into an HHMM integer. 7:05 becomes "0705", which parses to
                // 705. The user's "07:00" settings lose their colon and become 700, so the two
                // compare directly.
                var Time = int.Parse(item.Houre.ToString("00") + item.Minute.ToString("00"));

                // 早餐前
                if (Time >= int.Parse(_User.BreakfastBeforeStartTime.Replace(":", "")) && Time <= int.Parse(_User.BreakfastBeforeEndTime.Replace(":", "")))
                {
                    // The windows are tested in a fixed order (breakfast, lunch, dinner, then
                    // night), and the first window that contains the time decides the record. If
                    // windows overlap, the earlier one wins. A record inside a window whose tag
                    // was not requested is dropped, even when "no_flag" is requested. Start and
                    // end are both inclusive.
                    if (!_Request.Tags.Contains("breakfast_beforce"))
                        continue;
                    SortData.Add(item);
                }

                // 早餐後
                else if (Time >= int.Parse(_User.BreakfastAfterStartTime.Replace(":", "")) && Time <= int.Parse(_User.BreakfastAfterEndTime.Replace(":", "")))
                {
                    if (!_Request.Tags.Contains("breakfast_after"))
                        continue;
                    SortData.Add(item);
                }

                // 午餐前
                else if (Time >= int.Parse(_User.LunchBeforeStartTime.Replace(":", "")) && Time <= int.Parse(_User.LunchBeforeEndTime.Replace(":", "")))
                {
                    if (!_Request.Tags.Contains("lunch_beforce"))
                        continue;
                    SortData.Add(item);
                }

                // 午餐後
                else if (Time >= int.Parse(_User.LunchAfterStartTime.Replace(":", "")) && Time <= int.Parse(_User.LunchAfterEndTime.Replace(":", "")))
                {
                    if (!_Request.Tags.Contains("lunch_after"))
                        continue;
                    SortData.Add(item);
                }

                // 晚餐前
                else if (Time >= int.Parse(_User.DinnerBeforeStartTime.Replace(":", "")) && Time <= int.Parse(_User.DinnerBeforeEndTime.Replace(":", "")))
                {
                    if (!_Request.Tags.Contains("dinner_beforce"))
                        continue;
                    SortData.Add(item);
                }

                // 晚餐後
                else if (Time >= int.Parse(_User.DinnerAfterStartTime.Replace(":", "")) && Time <= int.Parse(_User.DinnerAfterEndTime.Replace(":", "")))
                {
                    if (!_Request.Tags.Contains("dinner_after"))
                        continue;
                    SortData.Add(item);
                }

                // 睡覺
                else if (TimeSlot.Contains(Time, _User.NightStartTime, _User.NightEndTime))
                {
                    // The night window is checked through TimeSlot.Contains with the raw setting
                    // strings rather than a plain range compare. A match is kept only when the
                    // "sleep" tag is requested.
                    if (!_Request.Tags.Contains("sleep"))
                        continue;
                    SortData.Add(item);
                }

                // 無設定
                else if (_Request.Tags.Contains("no_flag"))
                    SortData.Add(item);

            }

            // Records that match no window are kept only when "no_flag" was requested, as handled
            // in the final else branch.
            return SortData;

        }

        /// <summary>
        /// 紀錄表格部分
        /// </summary>
        private void ComposeDataTable(IContainer container)
        {

            // Builds the detailed report table: number, date, flag, time, value, unit and note. It
            // fetches and filters its own rows through GetMeterData, so _Request and _User must be
            // ready before the document is composed.
            var lang = LanguageManager.Instance.Current;

            container.Table(data =>
            {

                // 宣告欄位
                data.ColumnsDefinition(columns =>
                {
                    // The first column is fixed at 35 points. The other six share the remaining
                    // width in the ratio 2:1:1:1:1:2, with date and note wider.
                    columns.ConstantColumn(35);
                    columns.RelativeColumn(2);
                    columns.RelativeColumn(1);
                    columns.RelativeColumn(1);
                    columns.RelativeColumn(1);
                    columns.RelativeColumn(1);
                    columns.RelativeColumn(2);
                });

                // The data is read while the table is being built, so each rendering of this table
                // queries the database again.
                List<PatientsMeterData> mcData = GetMeterData();

                //--------------------------------------------
                // 標籤
                //--------------------------------------------
                data.Header(header =>
                {
                    // ShowOnce limits each header cell's content to a single rendering, so the
                    // labels are drawn once and not repeated on later pages.
                    header.Cell().Background(Colors.Grey.Lighten4).BorderLeft(0.5f).BorderBottom(0.31f).Border(0.25f).BorderColor(Colors.Grey.Medium).AlignMiddle().AlignCenter().PaddingVertical(4).ShowOnce().Text($"{lang.Number}").FontSize(9).SemiBold();
                    header.Cell().Background(Colors.Grey.Lighten4).BorderLeft(0.5f).BorderBottom(0.31f).Border(0.25f).BorderColor(Colors.Grey.Medium).AlignMiddle().AlignCenter().PaddingVertical(4).ShowOnce().Text($"{lang.Date}").FontSize(9).SemiBold();
                    header.Cell().Background(Colors.Grey.Lighten4).BorderLeft(0.5f).BorderBottom(0.31f).Border(0.25f).BorderColor(Colors.Grey.Medium).AlignMiddle().AlignCenter().PaddingVertical(4).ShowOnce().Text($"{lang.Flag}").FontSize(9).SemiBold();
                    header.Cell().Background(Colors.Grey.Lighten4).BorderLeft(0.5f).BorderBottom( 0.31f).Border(0.25f).BorderColor(Colors.Grey.Medium).AlignMiddle().AlignCenter().PaddingVertical(4).ShowOnce().Text($"{lang.Time}").FontSize(9).SemiBold();
                    header.Cell().Background(Colors.Grey.Lighten4).BorderLeft(0.5f).BorderBottom( 0.31f).Border(0.25f).BorderColor(Colors.Grey.Medium).AlignMiddle().AlignCenter().PaddingVertical(4).ShowOnce().Text($"{lang.BloodSugarValue}").FontSize(9).SemiBold();
                    header.Cell().Background(Colors.Grey.Lighten4).BorderLeft(0.5f).BorderBottom( 0.31f).Border(0.25f).BorderColor(Colors.Grey.Medium).AlignMiddle().AlignCenter().PaddingVertical(4).ShowOnce().Text($"{lang.Unit}").FontSize(9).SemiBold();
                    header.Cell().Background(Colors.Grey.Lighten4).BorderLeft(0.5f).BorderBottom( 0.31f).Border(0.25f).BorderColor(Colors.Grey.Medium).AlignMiddle().AlignCenter().PaddingVertical(4).ShowOnce().Text($"{lang.Note}").FontSize(9).SemiBold();
                });

                // 計算數量
                int count = 1;

                //--------------------------------------------
                // 資料
                //--------------------------------------------
                foreach (var item in mcData)
                {

                    // 組裝日期
                    string time = $"{item.Year}/{item.Month}/{item.Day}";

                    // 判斷顏色
                    Color Color = Colors.Black;

                    // 判斷數值是否正常
                    if (double.Parse(item.Value) > 126 || double.Parse(item.Value) < 67)
                        Color = Colors.Red.Darken1;

                    // 判斷標籤
                    string WindowString = lang.NoFlag;

                    // The label uses the same window order as the filter in GetMeterData, so a
                    // row's flag matches the tag it was kept under. Times outside every window
                    // keep lang.NoFlag.
                    int Time = int.Parse(item.Houre.ToString("00") + item.Minute.ToString("00"));

                    // 早餐前
                    if (Time >= int.Parse(_User.BreakfastBeforeStartTime.Replace(":", "")) && Time <= int.Parse(_User.BreakfastBeforeEndTime.Replace(":", "")))
                        WindowString = lang.BreakfastBeforce;

                    // 早餐後
                    else if (Time >= int.Parse(_User.BreakfastAfterStartTime.Replace(":", "")) && Time <= int.Parse(_User.BreakfastAfterEndTime.Replace(":", "")))
                        WindowString = lang.BreakfastAfter;

                    // 午餐前
                    else if (Time >= int.Parse(_User.LunchBeforeStartTime.Replace(":", "")) && Time <= int.Parse(_User.LunchBeforeEndTime.Replace(":", "")))
                        WindowString = lang.LunchBeforce;

                    // 午餐後
                    else if (Time >= int.Parse(_User.LunchAfterStartTime.Replace(":", "")) && Time <= int.Parse(_User.LunchAfterEndTime.Replace(":", "")))
                        WindowString = lang.LunchAfter;

                    // 晚餐前
                    else if (Time >= int.Parse(_User.DinnerBeforeStartTime.Replace(":", "")) && Time <= int.Parse(_User.DinnerBeforeEndTime.Replace(":", "")))
                        WindowString = lang.DinnerBeforce;

                    // 晚餐後
                    else if (Time >= int.Parse(_User.DinnerAfterStartTime.Replace(":", "")) && Time <= int.Parse(_User.DinnerAfterEndTime.Replace(":", "")))
                        WindowString = lang.DinnerAfter;

                    // 睡覺
                    else if (TimeSlot.Contains(Time, _User.NightStartTime, _User.NightEndTime))
                        WindowString = lang.SleepBeforce;

                    // 建立表格
                    data.Cell().Background(Colors.White).BorderLeft(0.5f).BorderBottom(0.31f).Border(0.25f).BorderColor(Colors.Grey.Medium).PaddingVertical(4).AlignCenter().Text($"{count}").FontSize(9).SemiBold();
                    // Each row adds exactly seven cells, in column order. QuestPDF fills cells
                    // left to right, so adding or removing one here would shift every later row.
                    data.Cell().Background(Colors.White).BorderLeft(0.5f).BorderBottom(0.31f).Border(0.25f).BorderColor(Colors.Grey.Medium).PaddingVertical(4).AlignCenter().Text($"{time}").FontSize(9).SemiBold();
                    data.Cell().Background(Colors.White).BorderLeft(0.5f).BorderBottom(0.31f).Border(0.25f).BorderColor(Colors.Grey.Medium).PaddingVertical(4).AlignCenter().Text($"{WindowString}").FontSize(9).SemiBold();
                    data.Cell().Background(Colors.White).BorderLeft(0.5f).BorderBottom(0.31f).Border(0.25f).BorderColor(Colors.Grey.Medium).PaddingVertical(4).AlignCenter().Text($"{item.Houre.ToString("00") + ":" + item.Minute.ToString("00")}").FontSize(9).SemiBold();
                    // Only the value cell is colored. A reading above 126 or below 67 is shown
                    // dark red (for example "130" or "60"), and anything from 67 to 126 stays
                    // black. Value is parsed with double.Parse, so a non-numeric value throws.
                    data.Cell().Background(Colors.White).BorderLeft(0.5f).BorderBottom(0.31f).Border(0.25f).BorderColor(Colors.Grey.Medium).PaddingVertical(4).AlignCenter().Text($"{item.Value}").FontSize(9).FontColor(Color).SemiBold();
                    data.Cell().Background(Colors.White).BorderLeft(0.5f).BorderBottom(0.31f).Border(0.25f).BorderColor(Colors.Grey.Medium).PaddingVertical(4).AlignCenter().Text($"{item.Unit}").FontSize(9).SemiBold();
                    data.Cell().Background(Colors.White).BorderLeft(0.5f).BorderBottom(0.31f).Border(0.25f).BorderColor(Colors.Grey.Medium).PaddingVertical(4).AlignCenter().Text($"{item.Note}").FontSize(9).SemiBold();

                    // 遞增
                    count++;

                }

            });
        }

        /// <summary>
        /// Builds a smaller six-column table from a list the caller supplies. There is no filtering
        /// or value coloring here. Only the flag label is computed, from the same _User windows.
        /// </summary>
        private void ComposeTableWithData(IContainer container, List<PatientsMeterData> data)
        {
            container.Table(tableObject =>
            {

                // 宣告欄位
                tableObject.ColumnsDefinition(columns =>
                {
                    // The first column is 37 points. The rest split in the ratio 2:1:1:1:2.5,
                    // giving the flag column the most room.
                    columns.ConstantColumn(37);
                    columns.RelativeColumn(2);
                    columns.RelativeColumn(1);
                    columns.RelativeColumn(1);
                    columns.RelativeColumn(1);
                    columns.RelativeColumn(2.5f);
                });

                var lang = LanguageManager.Instance.Current;

                //--------------------------------------------
                // 標籤
                //--------------------------------------------
                tableObject.Header(header =>
                {
                    header.Cell().BorderBottom(1).AlignCenter().ShowOnce().Text($"{lang.Number}").FontSize(8).SemiBold();
                    header.Cell().BorderBottom(1).AlignCenter().ShowOnce().Text($"{lang.Date}").FontSize(8).SemiBold();
                    header.Cell().BorderBottom(1).AlignCenter().ShowOnce().Text($"{lang.Time}").FontSize(8).SemiBold();
                    header.Cell().BorderBottom(1).AlignCenter().ShowOnce().Text($"{lang.BloodSugarValue}").FontSize(8).SemiBold();
                    header.Cell().BorderBottom(1).AlignCenter().ShowOnce().Text($"{lang.Unit}").FontSize(8).SemiBold();
                    header.Cell().BorderBottom(1).AlignCenter().ShowOnce().Text($"{lang.Flag}").FontSize(8).SemiBold();
                });

                // 計算數量
                int count = 1;

                // Rows follow the order of the given list and are numbered from 1. An empty list
                // produces just the header.
                foreach (var item in data)
                {

                    // 建立日期
                    var date = item.Year + "/" + item.Month + "/" + item.Day;

                    // 建立時間
                    var time = item.Houre.ToString("00") + ":" + item.Minute.ToString("00");

                    // 判斷標籤
                    string WindowString = lang.NoFlag;

                    // Uses the same HHMM conversion and first-match window order as GetMeterData,
                    // so overlapping windows label the same way in both tables.
                    int Time = int.Parse(item.Houre.ToString("00") + item.Minute.ToString("00"));

                    // 早餐前
                    if (Time >= int.Parse(_User.BreakfastBeforeStartTime.Replace(":", "")) && Time <= int.Parse(_User.BreakfastBeforeEndTime.Replace(":", "")))
                        WindowString = lang.BreakfastBeforce;

                    // 早餐後
                    else if (Time >= int.Parse(_User.BreakfastAfterStartTime.Replace(":", "")) && Time <= int.Parse(_User.BreakfastAfterEndTime.Replace(":", "")))
                        WindowString = lang.BreakfastAfter;

                    // 午餐前
                    else if (Time >= int.Parse(_User.LunchBeforeStartTime.Replace(":", "")) && Time <= int.Parse(_User.LunchBeforeEndTime.Replace(":", "")))
                        WindowString = lang.LunchBeforce;

                    // 午餐後
                    else if (Time >= int.Parse(_User.LunchAfterStartTime.Replace(":", "")) && Time <= int.Parse(_User.LunchAfterEndTime.Replace(":", "")))
                        WindowString = lang.LunchAfter;

                    // 晚餐前
                    else if (Time >= int.Parse(_User.DinnerBeforeStartTime.Replace(":", "")) && Time <= int.Parse(_User.DinnerBeforeEndTime.Replace(":", "")))
                        WindowString = lang.DinnerBeforce;

                    // 晚餐後
                    else if (Time >= int.Parse(_User.DinnerAfterStartTime.Replace(":", "")) && Time <= int.Parse(_User.DinnerAfterEndTime.Replace(":", "")))
                        WindowString = lang.DinnerAfter;

                    // 睡覺
                    else if (TimeSlot.Contains(Time, _User.NightStartTime, _User.NightEndTime))
                        WindowString = lang.SleepBeforce;

                    // 表格資料
                    tableObject.Cell().BorderBottom(1).AlignCenter().Text($"{count}").FontSize(8).SemiBold();
                    // The cell order here puts the flag last, unlike ComposeDataTable, where it is
                    // third. It must stay in step with the header order above.
                    tableObject.Cell().BorderBottom(1).AlignCenter().Text($"{date}").FontSize(8).SemiBold();
                    tableObject.Cell().BorderBottom(1).AlignCenter().Text($"{time}").FontSize(8).SemiBold();
                    tableObject.Cell().BorderBottom(1).AlignCenter().Text($"{item.Value}").FontSize(8).SemiBold();
                    tableObject.Cell().BorderBottom(1).AlignCenter().Text($"{item.Unit}").FontSize(8).SemiBold();
                    tableObject.Cell().BorderBottom(1).AlignCenter().Text($"{WindowString}").FontSize(8).SemiBold();

                    // 遞增
                    count++;

                }

            });
        }

        // 轉換
        [NonAction]
        public byte[] ConvertSvgToPng(string svgString, int width, int height)
        {
            // 轉換 SVG 成 SKPicture
            using var svg = new SKSvg();
            // Parses the SVG markup into an SKPicture. The picture is drawn at its own coordinates
            // with no scaling, so width and height should match the SVG's own size, such as the
            // values GetSvgDimensions returns. Anything outside that area is cut off.
            svg.FromSvg(svgString);
            var picture = svg.Picture;
            
            // 設定移動與渲染位置
            var imageInfo = new SKImageInfo(width, height);

            // The surface is exactly width by height pixels. Both are used as given, without any
            // check.
            using (var surface = SKSurface.Create(imageInfo))
            {

                var canvas = surface.Canvas;
                // Clearing to transparent keeps pixels the SVG does not paint transparent in the
                // PNG.
                canvas.Clear(SKColors.Transparent);

                // 繪製 SKPicture 
                canvas.DrawPicture(picture);
                canvas.Flush();

                // 輸出 PNG
                using (var image = surface.Snapshot())
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                {
                    // The encoded PNG is copied to a managed byte array before the image and data
                    // objects are disposed.
                    return data.ToArray();
                }

            }

        }

        /// <summary>
        /// 取得圖片大小
        /// </summary>
        private (int width, int height) GetSvgDimensions(string svgData)
        {

            // Works out an SVG's pixel size, trying viewBox first, then the width and height
            // attributes. If any parse throws, or neither attribute set is found, it falls back to
            // 800 by 400.
            try
            {

                // viewBox
                var viewBoxMatch = System.Text.RegularExpressions.Regex.Match(svgData, @"viewBox=""([^""]*)""");

                if (viewBoxMatch.Success)
                {

                    // The viewBox is split on single spaces only. "0 0 120.5 40" gives width
                    // ceil(120.5) = 121 and height 40. A comma-separated viewBox yields fewer than
                    // four parts and falls through to the width and height attributes. If a part
                    // fails to parse, the exception skips straight to the default.
                    var viewBoxValues = viewBoxMatch.Groups[1].Value.Split(' ');

                    if (viewBoxValues.Length >= 4)
                    {

                        // 使用 Ceiling 保證不會失真
                        var width = (int)Math.Ceiling(double.Parse(viewBoxValues[2], System.Globalization.CultureInfo.InvariantCulture));
                        var height = (int)Math.Ceiling(double.Parse(viewBoxValues[3], System.Globalization.CultureInfo.InvariantCulture));

                        return (width, height);

                    }

                }

                // width and height
                var widthMatch = System.Text.RegularExpressions.Regex.Match(svgData, @"width=""([^""]*)""");
                // This is reached only when viewBox is missing or has fewer than four
                // space-separated parts.
                var heightMatch = System.Text.RegularExpressions.Regex.Match(svgData, @"height=""([^""]*)""");

                if (widthMatch.Success && heightMatch.Success)
                {

                    // Strips everything but digits and dots, so "300px" becomes "300" and "100%"
                    // becomes "100". A value with no digits leaves an empty string, which fails to
                    // parse and leads to the default size.
                    var widthStr = System.Text.RegularExpressions.Regex.Replace(widthMatch.Groups[1].Value, @"[^0-9.]", "");
                    var heightStr = System.Text.RegularExpressions.Regex.Replace(heightMatch.Groups[1].Value, @"[^0-9.]", "");

                    var width = (int)Math.Ceiling(double.Parse(widthStr, System.Globalization.CultureInfo.InvariantCulture));
                    var height = (int)Math.Ceiling(double.Parse(heightStr, System.Globalization.CultureInfo.InvariantCulture));

                    return (width, height);

                }

            }
            catch { }

            // 預設值
            return (800, 400);

        }

        // 年齢計算
        private static string CalculateAge(string birthDateString)
        {

            // 取得語言
            var lang = LanguageManager.Instance.Current;

            // 檢查日期解析
            if (!DateTime.TryParse(birthDateString, out DateTime birthDate))
                return $"無效的日期格式";

            // Turns a birth-date string into "years, months, days" text using localized unit
            // words. An unparseable date returns a fixed message instead of throwing.
            DateTime CurrentData = DateTime.Now;

            int years = CurrentData.Year - birthDate.Year;
            int months = CurrentData.Month - birthDate.Month;
            int days = CurrentData.Day - birthDate.Day;

            if (days < 0)
            {
                months--;
                // Borrows a month when the day difference is negative, adding the length of the
                // month before the current one. For a birth day of 20 and a current day of 10 in
                // March, days = -10 + 28 (or 29) = 18 (or 19).
                days += DateTime.DaysInMonth(CurrentData.Year, CurrentData.Month == 1 ? 12 : CurrentData.Month - 1);
            }

            if (months < 0)
            {
                years--;
                // Borrows a year when months go negative. A birth month of 8 and a current month
                // of 3 (after the day borrow) gives 3 - 8 - 1 = -6, which becomes 6 months with
                // one fewer year.
                months += 12;
            }

            // Takes one more year off if now is still earlier than the birth date moved forward by
            // the computed years.
            if (CurrentData < birthDate.AddYears(years))
                years--;

            // Clamping to zero makes a birth date in the future read as 0 years, 0 months and 0
            // days instead of negative values.
            years = Math.Max(0, years);
            months = Math.Max(0, months);
            days = Math.Max(0, days);

            return $"{years}{lang.AgeYear} {months}{lang.AgeMonth} {days}{lang.AgeDay}";

        }

        // 新增資料
        [HttpPost("addLog")]
        [Authorize] // jwt 限制
        public IActionResult AddLogs([FromQuery] int id, RequestAddLog request)
        {
            // Creates one meter record for patient id. If OwnsPatient rejects the id, the response
            // is 404 rather than a permission error.
            if (!OwnsPatient(id))
            {
                return NotFound("error");
            }

            // 取得系統設定檔
            SystemConfig systemConfig = ConfigDBConnection.Query<SystemConfig>("SELECT * FROM \"system_config\"").FirstOrDefault();

            // 取得指定病患所有資料
            List<PatientsMeterData> data = ConfigDBConnection.Query<PatientsMeterData>("SELECT * FROM patients_meter_data WHERE \"patient\" = ?", id);

            // 建立資料
            PatientsMeterData newData = new PatientsMeterData();
            // DateTime.Parse throws on an unreadable Datetime. A record at the same year, month,
            // day, hour and minute as an existing one for this patient returns 409, so at most one
            // reading per patient per minute is added here. Seconds are ignored.
            DateTime newTime = DateTime.Parse(request.Datetime);

            // 進行檢查是否已經存在
            if (data.Any(r => r.Year == newTime.Year && r.Month == newTime.Month && r.Day == newTime.Day && r.Houre == newTime.Hour && r.Minute == newTime.Minute))
            {
                // 返回已經存在
                return Conflict("error");
            }

            // 建立基礎資訊
            newData.Year = newTime.Year;
            newData.Month = newTime.Month;
            newData.Day = newTime.Day;
            newData.Houre = newTime.Hour;
            newData.Minute = newTime.Minute;
            // The numeric value is stored as text, which is why the table code parses it back with
            // double.Parse.
            newData.Value = request.Value.ToString();
            newData.Unit = request.Unit;
            newData.Patient = id;
            newData.Note = request.Notes;

            // 插入資料
            ConfigDBConnection.Insert(newData);

            // The new record's database id is not returned, only the "success" text.
            return Ok("success");
        }

        // 更新資料
        [HttpPut("updateLog")]
        [Authorize] // jwt 限制
        public IActionResult UpdateLogs([FromQuery] int id, RequestUpdateLog request ) {

            // 取得系統設定檔
            SystemConfig systemConfig = ConfigDBConnection.Query<SystemConfig>("SELECT * FROM \"system_config\"").FirstOrDefault();

            // 取得指定病患指定資料
            PatientsMeterData data = ConfigDBConnection.Query<PatientsMeterData>("SELECT * FROM patients_meter_data WHERE \"patient\" = ? AND \"id\" = ?", id, request.ID).FirstOrDefault();
            // The record is looked up by both patient id and record id, so a record id that
            // belongs to another patient finds nothing and gives 404, just like a failed ownership
            // check.
            if (data == null || !OwnsPatient(id))
            {
                return NotFound("error");
            }

            DateTime newTime = DateTime.Parse(request.Datetime);

            // The date and time fields are overwritten from the parsed Datetime. Patient is not
            // touched, so the record stays with the same patient.
            data.Year = newTime.Year;
            data.Month = newTime.Month;
            data.Day = newTime.Day;
            data.Houre = newTime.Hour;
            data.Minute = newTime.Minute;
            data.Value = request.Value.ToString();
            data.Unit = request.Unit;
            data.Note = request.Note;

            ConfigDBConnection.Update(data);

            return Ok("success");

        }

        // 刪除資料
        [HttpDelete("deleteLog")]
        [Authorize] // jwt 限制
        public IActionResult DeleteLogs([FromQuery] int id , [FromQuery] int? user) {

            // 取得指定病患指定資料
            var Data = ConfigDBConnection.Query<PatientsMeterData>("SELECT * FROM patients_meter_data WHERE \"id\" = ?", id).FirstOrDefault();
            // Here id is the record id, not a patient id. Ownership is checked against the patient
            // stored on the found record, and a missing record or failed check both give 404.
            if (Data == null || !OwnsPatient(Data.Patient))
            {
                return NotFound("error");
            }

            // Deletes the single record that was found. Other records for the patient are not
            // affected.
            ConfigDBConnection.Delete(Data);

            return Ok("success");

        }
    }
}
