/*
 * Builds the rows and tables of a diabetes PDF report. GetMeterData loads the current user's meter
 * readings for the requested date range from the database, tags each one with a meal or sleep slot
 * taken from the user's configured times, and keeps only the tags the request asked for.
 * ComposeTableWithData lays those tagged readings out as a QuestPDF table, and ComposeDataTable
 * draws the same header alone. The file also turns SVG text into PNG bytes with Svg.Skia and
 * SkiaSharp, reads an SVG's size from its markup, and formats an age from a birth date. The
 * methods share the class's _Request, _User, ConfigDBConnection and lang members.
 */
using Microsoft.AspNetCore.Mvc;
using TalvoDor.SmartGlyc.BasicUtlis;
using TalvoDor.SmartGlyc.Database.SQLiteUtlis;
using TalvoDor.SmartGlyc.Language;
using TalvoDor.SmartGlyc.Models;
using TalvoDor.SmartGlyc.Models.Database;
using TalvoDor.SmartGlyc.Models.FontEnd;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SkiaSharp;
using Svg.Skia;
using System.Text.RegularExpressions;

namespace TalvoDor.SmartGlyc.Controllers
{
    public partial class DiabetesReportController : ControllerBase
    {
        private List<MeterData> GetMeterData()
        {
            // Both branches below replace this list, so the empty start value is never returned as
            // is.
            List<MeterData> Unfiltered_data = new List<MeterData>();
            // Any QueryMode other than "past" is read as an explicit StartDate/EndDate range.
            if (_Request.QueryMode == "past")
            {
                // Only the calendar day of each bound is used later, so the whole start day
                // through all of today is included.
                DateTime start_DT = DateTime.Now.AddDays(-_Request.QueryDays);
                DateTime end_DT = DateTime.Now;
                // year*10000 + month*100 + day gives a yyyymmdd integer, and it sorts like the
                // date because month and day each fit in two digits; the SQL builds the same
                // number from the stored columns.
                int dn1 = start_DT.Year * 10000 + start_DT.Month * 100 + start_DT.Day;
                int dn2 = end_DT.Year * 10000 + end_DT.Month * 100 + end_DT.Day;

                // Values bind to the ? placeholders in order, and the results are limited to the
                // current user's Id.
                Unfiltered_data = ConfigDBConnection
                    .Query<MeterData>("SELECT * FROM meter_data WHERE (year * 10000 + month * 100 + day) BETWEEN ? AND ? AND \"user\" = ?", dn1, dn2, _User.Id);

            }
            else
            {
                // DateTime.Parse uses the current culture and throws on text it cannot read, so a
                // bad StartDate or EndDate fails the whole call.
                DateTime start_DT = DateTime.Parse(_Request.StartDate);
                DateTime end_DT = DateTime.Parse(_Request.EndDate);
                int dn1 = start_DT.Year * 10000 + start_DT.Month * 100 + start_DT.Day;
                int dn2 = end_DT.Year * 10000 + end_DT.Month * 100 + end_DT.Day;
                // BETWEEN includes both ends, so readings on StartDate and on EndDate are both
                // returned.
                Unfiltered_data = ConfigDBConnection
                            .Query<MeterData>("SELECT * FROM meter_data WHERE (year * 10000 + month * 100 + day) BETWEEN ? AND ? AND \"user\" = ?", dn1, dn2, _User.Id);
            }

            // Receives only readings whose slot tag was requested, each with VirtualTag set for
            // the table.
            List<MeterData> data = new List<MeterData>();
            foreach (var item in Unfiltered_data)
            {
                
                
                // Padding both parts to two digits gives an hhmm integer: 7:05 becomes "0705",
                // which is 705, and it compares directly with a bound like "07:30" read as 730.
                int inttime = int.Parse(item.Houre.ToString("00") + item.Minute.ToString("00"));
                // Each slot bound is a closed range on hhmm; the night slot may cross midnight. A
                // reading is checked against the slots in this order. Once its time falls in a
                // slot, the later slots are skipped, and the reading is added only if that slot's
                // tag was requested, so it is added at most once.
                // A bound that is not "HH:mm" or "H:mm" makes int.Parse throw.
                if (inttime >= int.Parse(_User.BreakfastBeforeStartTime.Replace(":", "")) && inttime <= int.Parse(_User.BreakfastBeforeEndTime.Replace(":", "")))
                {
                    // Tag keys must match the request strings exactly, including the "beforce"
                    // spelling.
                    if (!_Request.Tags.Contains("breakfast_beforce"))
                        continue;
                    item.VirtualTag = lang.BreakfastBeforce;
                    data.Add(item);
                }
                else if (inttime >= int.Parse(_User.BreakfastAfterStartTime.Replace(":", "")) && inttime <= int.Parse(_User.BreakfastAfterEndTime.Replace(":", "")))
                {
                    if (!_Request.Tags.Contains("breakfast_after"))
                        continue;
                    item.VirtualTag = lang.BreakfastAfter;
                    data.Add(item);
                }
                else if (inttime >= int.Parse(_User.LunchBeforeStartTime.Replace(":", "")) && inttime <= int.Parse(_User.LunchBeforeEndTime.Replace(":", "")))
                {
                    if (!_Request.Tags.Contains("lunch_beforce"))
                        continue;
                    item.VirtualTag = lang.LunchBeforce;
                    data.Add(item);
                }
                else if (inttime >= int.Parse(_User.LunchAfterStartTime.Replace(":", "")) && inttime <= int.Parse(_User.LunchAfterEndTime.Replace(":", "")))
                {
                    if (!_Request.Tags.Contains("lunch_after"))
                        continue;
                    item.VirtualTag = lang.LunchAfter;
                    data.Add(item);
                }
                else if (inttime >= int.Parse(_User.DinnerBeforeStartTime.Replace(":", "")) && inttime <= int.Parse(_User.DinnerBeforeEndTime.Replace(":", "")))
                {
                    if (!_Request.Tags.Contains("dinner_beforce"))
                        continue;
                    item.VirtualTag = lang.DinnerBeforce;
                    data.Add(item);
                }
                else if (inttime >= int.Parse(_User.DinnerAfterStartTime.Replace(":", "")) && inttime <= int.Parse(_User.DinnerAfterEndTime.Replace(":", "")))
                {
                    if (!_Request.Tags.Contains("dinner_after"))
                        continue;
                    item.VirtualTag = lang.DinnerAfter;
                    data.Add(item);
                }
                else if (TimeSlot.Contains(inttime, _User.NightStartTime, _User.NightEndTime))
                {
                    // Unlike the day slots, the night slot is tested by TimeSlot.Contains on the
                    // raw time strings.
                    if (!_Request.Tags.Contains("sleep"))
                        continue;
                    item.VirtualTag = lang.SleepBeforce;
                    data.Add(item);
                }else if (_Request.Tags.Contains("no_flag"))
                {
                    // Only readings that match no slot reach here, so a reading inside a slot
                    // whose tag was not requested is dropped even when "no_flag" is requested.
                    item.VirtualTag = lang.NoFlag;
                    data.Add(item);
                }
            }

            // Readings keep the query's order; no sorting is done here.
            return data;
        }

        /// <summary>
        /// Draws only the column layout and header row, with no data rows.
        /// </summary>
        private void ComposeDataTable(IContainer container)
        {
            BaseLanguageStrings lang = LanguageManager.Instance.Current;
            container.Table(table =>
            {
                // 設定欄位寬度
                table.ColumnsDefinition(columns =>
                {
                    // The first column is fixed at 37 points, and the rest share the leftover
                    // width in the ratio 2:1:1:1.5:1:1:1.5 (9 parts); with 450 points left over,
                    // the time column gets 100.
                    columns.ConstantColumn(37); // # 欄
                    columns.RelativeColumn(2); // 時間
                    columns.RelativeColumn(1); // 血糖
                    columns.RelativeColumn(1); // 胰島素
                    columns.RelativeColumn(1.5f); // 標記
                    columns.RelativeColumn(1); // 醣類
                    columns.RelativeColumn(1); // 備註
                    columns.RelativeColumn(1.5f); // 儀器
                });

                // 表頭
                table.Header(header =>
                {
                    // The same style is applied to each of the eight header cells; header content
                    // is repeated when the table spans pages.
                    Func<IContainer, IContainer> headerCellStyle = header => header
                    .Background(Colors.Grey.Lighten3)
                    .Border(1)
                    .BorderColor(Colors.Grey.Medium)
                    .Padding(8);

                    // Cells fill the columns left to right, so the eight header texts must stay in
                    // the same order as the column definitions.
                    header.Cell().Element(headerCellStyle).Text(lang.Number);
                    header.Cell().Element(headerCellStyle).Text(lang.DateTime);
                    header.Cell().Element(headerCellStyle).Text(lang.BloodSugarValue);
                    header.Cell().Element(headerCellStyle).Text(lang.HeaderCell_Insulin);
                    header.Cell().Element(headerCellStyle).Text(lang.Flag);
                    header.Cell().Element(headerCellStyle).Text(lang.HeaderCell_Carb);
                    header.Cell().Element(headerCellStyle).Text(lang.Note);
                    header.Cell().Element(headerCellStyle).Text(lang.HeaderCell_Device);
                });

            });
        }
        /// <summary>
        /// Uses the same layout as ComposeDataTable and adds one row per reading, expecting the
        /// tagged list from GetMeterData.
        /// </summary>
        private void ComposeTableWithData(IContainer container, List<MeterData> data)
        {
            BaseLanguageStrings lang = LanguageManager.Instance.Current;
            container.Table(table =>
            {
                // 資料列
                uint serial = 1;

                // 設定欄位寬度
                table.ColumnsDefinition(columns =>
                {
                    columns.ConstantColumn(37); // # 欄
                    columns.RelativeColumn(2); // 時間
                    columns.RelativeColumn(1); // 血糖
                    columns.RelativeColumn(1); // 胰島素
                    columns.RelativeColumn(1.5f); // 標記
                    columns.RelativeColumn(1); // 醣類
                    columns.RelativeColumn(1); // 備註
                    columns.RelativeColumn(1.5f); // 儀器
                });

                // 表頭
                table.Header(header =>
                {
                    Func<IContainer, IContainer> headerCellStyle = header => header
                    .Background(Colors.Grey.Lighten3)
                    .Border(1)
                    .BorderColor(Colors.Grey.Medium)
                    .Padding(8);

                    header.Cell().Element(headerCellStyle).Text(lang.Number);
                    header.Cell().Element(headerCellStyle).Text(lang.DateTime);
                    header.Cell().Element(headerCellStyle).Text(lang.BloodSugarValue);
                    header.Cell().Element(headerCellStyle).Text(lang.HeaderCell_Insulin);
                    header.Cell().Element(headerCellStyle).Text(lang.Flag);
                    header.Cell().Element(headerCellStyle).Text(lang.HeaderCell_Carb);
                    header.Cell().Element(headerCellStyle).Text(lang.Note);
                    header.Cell().Element(headerCellStyle).Text(lang.HeaderCell_Device);
                });

                // Each reading writes exactly eight cells in column order, so a row stays aligned
                // only if none are added or removed; serial starts at 1 on each call.
                foreach (var item in data)
                {
                    table.Cell().Text((serial++).ToString()).FontSize(9);
                    // The date parts are not padded but the time is: hour 7, minute 5 prints as
                    // "07:05".
                    table.Cell().Text($"{item.Year}/{item.Month}/{item.Day}  {item.Houre:00}:{item.Minute:00}").FontSize(9);
                    // Only values strictly below LowGlucose or strictly above HighGlucose are
                    // shaded red; a value equal to either limit is shaded green.
                    if (item.Glucose < _User.LowGlucose)
                    {
                        table.Cell().Background(Colors.Red.Lighten3).Text($"{item.Glucose}").FontSize(9);
                    }
                    else if (item.Glucose > _User.HighGlucose)
                    {
                        table.Cell().Background(Colors.Red.Lighten3).Text($"{item.Glucose}").FontSize(9);
                    }
                    else
                    {
                        table.Cell().Background(Colors.Green.Lighten3).Text($"{item.Glucose}").FontSize(9);
                    }
                    table.Cell().Text($"{item.Insulin}").FontSize(9);
                    // VirtualTag is filled only by GetMeterData, so readings from elsewhere show
                    // an empty flag.
                    table.Cell().Text($"{item.VirtualTag}").FontSize(9);
                    table.Cell().Text($"{item.Carb}").FontSize(9);
                    table.Cell().Text($"{item.Note}").FontSize(9);
                    table.Cell().Text($"{item.MeterModel}").FontSize(9);
                }
            });
        }

        /// <summary>
        /// NonAction stops ASP.NET Core from exposing this public method as an action.
        /// </summary>
        [NonAction]
        public byte[] ConvertSvgToPng(string svgString, int width, int height)
        {
            using SKSvg svg = new SKSvg();
            // The SVG is parsed into an SKPicture, which is drawn onto the surface below.
            svg.FromSvg(svgString);
            SKPicture picture = svg.Picture;

            // Define output size
            SKImageInfo imageInfo = new SKImageInfo(width, height);

            // The picture is drawn at its own coordinates with no scaling, so the width and height
            // only set the canvas size and anything outside it is cut off.
            using (var surface = SKSurface.Create(imageInfo))
            {
                SKCanvas canvas = surface.Canvas;
                // Clearing to transparent keeps undrawn pixels transparent in the PNG.
                canvas.Clear(SKColors.Transparent);

                // Draw SVG to canvas
                canvas.DrawPicture(picture);
                canvas.Flush();

                // Convert SKImage to byte array
                using (var image = surface.Snapshot())
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                {
                    // The encoded PNG is copied into a new array before the image and data objects
                    // are disposed.
                    return data.ToArray();
                }
            }
        }
        /// <summary>
        /// Tries the viewBox first, then the width and height attributes, and falls back to 800x400
        /// if neither gives a size.
        /// </summary>
        private (int width, int height) GetSvgDimensions(string svgData)
        {
            // Any parse error below is caught, so bad markup returns the default size instead of
            // throwing.
            try
            {
                // Try to find viewBox first
                var viewBoxMatch = Regex.Match(svgData, @"viewBox=""([^""]*)""");
                if (viewBoxMatch.Success)
                {
                    // The split is on single spaces only: "0 0 640.5 300" gives 641 by 300 after
                    // Math.Ceiling, but a comma-separated viewBox yields fewer than four parts and
                    // falls through to the attributes.
                    var viewBoxValues = viewBoxMatch.Groups[1].Value.Split(' ');
                    if (viewBoxValues.Length >= 4)
                    {
                        // viewBox="0 0 width height"
                        var width = (int)Math.Ceiling(double.Parse(viewBoxValues[2], System.Globalization.CultureInfo.InvariantCulture));
                        var height = (int)Math.Ceiling(double.Parse(viewBoxValues[3], System.Globalization.CultureInfo.InvariantCulture));
                        return (width, height);
                    }
                }

                // If no viewBox, try width and height attributes
                var widthMatch = Regex.Match(svgData, @"width=""([^""]*)""");
                var heightMatch = Regex.Match(svgData, @"height=""([^""]*)""");

                if (widthMatch.Success && heightMatch.Success)
                {
                    // Remove "px" or other units if present
                    var widthStr = Regex.Replace(widthMatch.Groups[1].Value, @"[^0-9.]", "");
                    var heightStr = Regex.Replace(heightMatch.Groups[1].Value, @"[^0-9.]", "");

                    var width = (int)Math.Ceiling(double.Parse(widthStr, System.Globalization.CultureInfo.InvariantCulture));
                    var height = (int)Math.Ceiling(double.Parse(heightStr, System.Globalization.CultureInfo.InvariantCulture));
                    return (width, height);
                }
            }
            catch
            {
                // If parsing fails, return default size
            }

            // Return default size if cannot get dimensions
            return (800, 400);
        }

        /// <summary>
        /// Returns the time from the birth date to now as localized years, months and days.
        /// </summary>
        private static string CalculateAge(string birthDateString)
        {
            BaseLanguageStrings lang = LanguageManager.Instance.Current;
            // 嘗試解析輸入的生日日期
            if (!DateTime.TryParse(birthDateString, out DateTime birthDate))
            {
                // Unlike the success case, this message is a fixed literal and is not taken from
                // lang.
                return "無效的日期格式";
            }

            // 取得當前日期
            DateTime today = DateTime.Now;

            // 初始化年齡、月齡和天齡
            int years = today.Year - birthDate.Year;
            // Month and day differences can be negative here and are borrowed from below.
            int months = today.Month - birthDate.Month;
            int days = today.Day - birthDate.Day;

            // 根據生日日期調整年齡、月齡和天齡
            if (days < 0)
            {
                months--;
                // A negative day count borrows the length of the month before today's month, and
                // January borrows December's 31 days.
                days += DateTime.DaysInMonth(today.Year, today.Month == 1 ? 12 : today.Month - 1);
            }

            if (months < 0)
            {
                // A negative month count borrows one year as 12 months.
                years--;
                months += 12;
            }

            // 如果當前月份和日期小於生日月份和日期
            if (today < birthDate.AddYears(years))
            {
                // If the birth date plus the computed years is still after today, one more year is
                // taken off.
                years--;
            }

            // 確保所有值不小於0
            years = Math.Max(0, years); // 年齡不小於0
            // Clamping keeps a future birth date from showing negative parts.
            months = Math.Max(0, months); // 月齡不小於0
            days = Math.Max(0, days); // 天齡不小於0

            // The numbers are joined with the language's unit words, with spaces between the
            // parts.
            return $"{years}{lang.AgeYear} {months}{lang.AgeMonth} {days}{lang.AgeDay}";
        }

    }
}
