/*
 * Builds the body of a PDF table that lists one user's meter readings for a chosen date range, one
 * six-cell row per reading. Rows come from the meter_data table in SQLite, either for the last
 * QueryDays days or for an explicit start and end date taken from gy._Request. Each reading's
 * clock time is matched against the user's meal and night windows in gy._User. The first window
 * that fits sets the row's label and the limits that flag the value as high, low or normal. The
 * request's Tags decide which periods appear, and gy._SysConfig supplies the date layout and the
 * display unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using TalvoDor.SmartGlyc.BasicUtlis;
using TalvoDor.SmartGlyc.Models.Database;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SQLite;

namespace TalvoDor.SmartGlyc.Controllers
{
    public partial class DiabetesReportController : ControllerBase
    {
        private sealed partial class aj
        {
            /// <summary>
            /// Sets up the columns and the header, queries the readings, then adds cells. QuestPDF
            /// fills a table left to right and wraps after the sixth cell, so every reading that is
            /// shown must add exactly six cells; otherwise all later rows shift into the wrong
            /// columns. An unparsable request date, window time or stored value throws out of this
            /// method, and the table body is not finished.
            /// </summary>
            internal void ha(TableDescriptor table)
            {
                // Six fixed widths, 370 points in all. In the order the cells are added they hold
                // the id, the date and time, the value, the unit, the period label and the status,
                // so the label column is 40 wide and the status column 130.
                table.ColumnsDefinition(delegate(TableColumnsDefinitionDescriptor columns)
                {
                    columns.ConstantColumn(40f);
                    columns.ConstantColumn(60f);
                    columns.ConstantColumn(50f);
                    columns.ConstantColumn(50f);
                    columns.ConstantColumn(40f);
                    columns.ConstantColumn(130f);
                });
                table.Header(hb);
                List<MeterData> DataList = new List<MeterData>();
                // Only the exact, case-sensitive string "past" selects the rolling window. Any
                // other QueryMode, null included, takes the explicit-date branch.
                if (gy._Request.QueryMode == "past")
                {
                    // Counts back QueryDays from the local clock. Only the calendar day is kept
                    // below and BETWEEN includes both ends, so a QueryDays of 7 covers eight
                    // calendar days, today and the seven before it, and a QueryDays of 0 covers
                    // today only.
                    DateTime startDate = DateTime.Now.AddDays(-gy._Request.QueryDays);
                    DateTime endDate = DateTime.Now;
                    // Packs a date into one integer, year*10000 + month*100 + day. Month 3 day 5
                    // adds 305 and month 12 day 31 adds 1231. The part below the year never
                    // reaches 10000, so integer order matches calendar order, and the SQL builds
                    // the same integer from the year, month and day columns before comparing.
                    int startValue = startDate.Year * 10000 + startDate.Month * 100 + startDate.Day;
                    int endValue = endDate.Year * 10000 + endDate.Month * 100 + endDate.Day;
                    // The three ? placeholders are bound in order to the start value, the end
                    // value and gy._User.Id. The query has no ORDER BY, so rows come in the order
                    // SQLite returns them and the table lists them that way.
                    DataList = Database.SQLiteUtlis.ConfigDBConnection.Query<MeterData>("SELECT * FROM meter_data WHERE (year * 10000 + month * 100 + day) BETWEEN ? AND ? AND \"user\" = ?", startValue, endValue, gy._User.Id);
                }
                else
                {
                    // DateTime.Parse reads the strings with the current culture and throws on a
                    // null or unreadable value. Any time part is dropped by the packing below. If
                    // the start packs higher than the end, BETWEEN matches nothing and no body
                    // rows are added.
                    DateTime startDate2 = DateTime.Parse(gy._Request.StartDate);
                    DateTime endDate2 = DateTime.Parse(gy._Request.EndDate);
                    int startValue2 = startDate2.Year * 10000 + startDate2.Month * 100 + startDate2.Day;
                    int endValue2 = endDate2.Year * 10000 + endDate2.Month * 100 + endDate2.Day;
                    DataList = Database.SQLiteUtlis.ConfigDBConnection.Query<MeterData>("SELECT * FROM meter_data WHERE (year * 10000 + month * 100 + day) BETWEEN ? AND ? AND \"user\" = ?", startValue2, endValue2, gy._User.Id);
                }
                // Each reading is handled on its own and adds either no cells or one full row of
                // six.
                foreach (MeterData item in DataList)
                {
                    // Builds an hhmm integer from item.Houre and item.Minute. Houre 7 and Minute 5
                    // give "0705", which parses to 705, and 23 and 59 give 2359. The window bounds
                    // get the same form by stripping the colon, so "07:30" becomes 730 and the two
                    // compare as times of day.
                    int time = int.Parse(item.Houre.ToString("00") + item.Minute.ToString("00"));
                    // The periods are tested in a fixed order. Both window ends are inclusive. A
                    // reading is shown only if its time falls in the window and the request's Tags
                    // include that period's tag. If the time fits but the tag is missing, the
                    // reading is left out. Where windows overlap, the earlier test wins.
                    if (time >= int.Parse(gy._User.BreakfastBeforeStartTime.Replace(":", "")) && time <= int.Parse(gy._User.BreakfastBeforeEndTime.Replace(":", "")))
                    {
                        // The tag is compared exactly as written, so the request must carry
                        // "breakfast_beforce" for rows in this window to show.
                        if (!gy._Request.Tags.Contains("breakfast_beforce"))
                            continue;
                        // First cell of the row: the reading's database id in 6-point text, with
                        // the same grey border and 3-point padding as the next four cells.
                        IContainer idCell = table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f);
                        idCell.Text(item.Id.ToString()).FontSize(6f);
                        // Starts empty, and exactly one of the two branches below sets it.
                        string DateTime2 = string.Empty;
                        // Only the exact value "US" puts the month first; every other DateFormat,
                        // null included, puts the day first. Month 3, day 5 at 07:05 shows as
                        // 03/05/ then the year here, and as 05/03/ then the year otherwise. The
                        // year is appended unpadded, as stored, and the time is always hh:mm from
                        // the stored fields.
                        if (gy._SysConfig.DateFormat == "US")
                        {
                            int month = item.Month;
                            int day = item.Day;
                            DateTime2 = month.ToString("00") + "/" + day.ToString("00") + "/" + item.Year + " " + item.Houre.ToString("00") + ":" + item.Minute.ToString("00");
                        }
                        else
                        {
                            int day = item.Day;
                            int month = item.Month;
                            DateTime2 = day.ToString("00") + "/" + month.ToString("00") + "/" + item.Year + " " + item.Houre.ToString("00") + ":" + item.Minute.ToString("00");
                        }
                        // Second cell: the formatted date and time. Its time comes from item.Houre
                        // and item.Minute directly, not from the packed time integer.
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(DateTime2)
                            .FontSize(6f);
                        // item.Value is stored as text. double.Parse turns it into a number and
                        // throws on non-numeric text. The number goes to UnitConverter.Converter
                        // together with the configured unit and the reading's own unit, and the
                        // result's ToString is what the value cell shows.
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(UnitConverter.Converter(gy._SysConfig.Unit, item.Unit, double.Parse(item.Value)).ToString())
                            .FontSize(6f);
                        // The unit cell always shows the configured unit, not item.Unit, because
                        // the value beside it has gone through the converter with that unit.
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(gy._SysConfig.Unit)
                            .FontSize(6f);
                        // Fifth cell: the lang label for the period whose window matched. Each
                        // period block writes its own label here.
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(lang.BreakfastBeforce)
                            .FontSize(6f);
                        double outValue;
                        // The conversion runs again with the same arguments, and its text is
                        // parsed back, so the number compared with the limits is exactly the one
                        // printed in the value cell. If that text does not parse, the else branch
                        // still writes a green cell with no text, so the row keeps its six cells.
                        if (double.TryParse(UnitConverter.Converter(gy._SysConfig.Unit, item.Unit, double.Parse(item.Value)).ToString(), out outValue))
                        {
                            // A value above the maximum is high and a value below the minimum is
                            // low. A value exactly equal to either limit counts as normal. The
                            // limits were converted to the report's unit when the user was read.
                            if (outValue > gy._User.BreakfastBeforeMaxLimit)
                            {
                                // Status cells use 5-point padding and a light background: red for
                                // high, blue for low and green for normal. With limits of 70 and
                                // 180, a value of 200 lands here, 60 lands in the blue branch and
                                // 120 in the green one.
                                table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Red.Lighten4)
                                    .Padding(5f)
                                    .Text(lang.HighBloodSugar)
                                    .FontSize(6f);
                            }
                            else if (outValue < gy._User.BreakfastBeforeMinLimit)
                            {
                                table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Blue.Lighten4)
                                    .Padding(5f)
                                    .Text(lang.LowBloodSugar)
                                    .FontSize(6f);
                            }
                            else
                            {
                                table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4)
                                    .Padding(5f)
                                    .Text(lang.NormalBloodSugar)
                                    .FontSize(6f);
                            }
                        }
                        else
                        {
                            table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4)
                                .Padding(5f)
                                .Text("")
                                .FontSize(6f);
                        }
                        // Without this continue the reading would also be tested against the later
                        // windows and the no_flag fallback, and a second row could be written for
                        // the same reading.
                        continue;
                    }
                    // Same inclusive hhmm test, using the after-breakfast bounds. With these
                    // inline tests, a start later than its end matches no time at all. Bounds that
                    // are not digits once the colon is removed make int.Parse throw.
                    if (time >= int.Parse(gy._User.BreakfastAfterStartTime.Replace(":", "")) && time <= int.Parse(gy._User.BreakfastAfterEndTime.Replace(":", "")))
                    {
                        if (!gy._Request.Tags.Contains("breakfast_after"))
                            continue;
                        // Every period block repeats the same six cells in the same order. Any
                        // change to one block's cells must be made in all of them to keep the
                        // columns aligned.
                        IContainer idCell2 = table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f);
                        idCell2.Text(item.Id.ToString()).FontSize(6f);
                        string DateTime3 = string.Empty;
                        if (gy._SysConfig.DateFormat == "US")
                        {
                            int month = item.Month;
                            int day = item.Day;
                            DateTime3 = month.ToString("00") + "/" + day.ToString("00") + "/" + item.Year + " " + item.Houre.ToString("00") + ":" + item.Minute.ToString("00");
                        }
                        else
                        {
                            int day = item.Day;
                            int month = item.Month;
                            DateTime3 = day.ToString("00") + "/" + month.ToString("00") + "/" + item.Year + " " + item.Houre.ToString("00") + ":" + item.Minute.ToString("00");
                        }
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(DateTime3)
                            .FontSize(6f);
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(UnitConverter.Converter(gy._SysConfig.Unit, item.Unit, double.Parse(item.Value)).ToString())
                            .FontSize(6f);
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(gy._SysConfig.Unit)
                            .FontSize(6f);
                        // The label comes from lang.BreakfastAfter, which pairs with the
                        // "breakfast_after" tag and the BreakfastAfter limits used below.
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(lang.BreakfastAfter)
                            .FontSize(6f);
                        double outValue2;
                        if (double.TryParse(UnitConverter.Converter(gy._SysConfig.Unit, item.Unit, double.Parse(item.Value)).ToString(), out outValue2))
                        {
                            // High and low here use BreakfastAfterMaxLimit and
                            // BreakfastAfterMinLimit, not the before-breakfast limits, so the same
                            // value can be flagged differently depending on the matched window.
                            if (outValue2 > gy._User.BreakfastAfterMaxLimit)
                            {
                                table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Red.Lighten4)
                                    .Padding(5f)
                                    .Text(lang.HighBloodSugar)
                                    .FontSize(6f);
                            }
                            else if (outValue2 < gy._User.BreakfastAfterMinLimit)
                            {
                                table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Blue.Lighten4)
                                    .Padding(5f)
                                    .Text(lang.LowBloodSugar)
                                    .FontSize(6f);
                            }
                            else
                            {
                                table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4)
                                    .Padding(5f)
                                    .Text(lang.NormalBloodSugar)
                                    .FontSize(6f);
                            }
                        }
                        else
                        {
                            table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4)
                                .Padding(5f)
                                .Text("")
                                .FontSize(6f);
                        }
                        continue;
                    }
                    // The window strings are re-parsed for every reading rather than once before
                    // the loop. A bad LunchBefore bound therefore throws on the first reading that
                    // gets this far, not when the method starts.
                    if (time >= int.Parse(gy._User.LunchBeforeStartTime.Replace(":", "")) && time <= int.Parse(gy._User.LunchBeforeEndTime.Replace(":", "")))
                    {
                        // Rows in the before-lunch window appear only when the request carries
                        // "lunch_beforce".
                        if (!gy._Request.Tags.Contains("lunch_beforce"))
                            continue;
                        IContainer idCell3 = table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f);
                        idCell3.Text(item.Id.ToString()).FontSize(6f);
                        string DateTime4 = string.Empty;
                        if (gy._SysConfig.DateFormat == "US")
                        {
                            int month = item.Month;
                            int day = item.Day;
                            DateTime4 = month.ToString("00") + "/" + day.ToString("00") + "/" + item.Year + " " + item.Houre.ToString("00") + ":" + item.Minute.ToString("00");
                        }
                        else
                        {
                            int day = item.Day;
                            int month = item.Month;
                            DateTime4 = day.ToString("00") + "/" + month.ToString("00") + "/" + item.Year + " " + item.Houre.ToString("00") + ":" + item.Minute.ToString("00");
                        }
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(DateTime4)
                            .FontSize(6f);
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(UnitConverter.Converter(gy._SysConfig.Unit, item.Unit, double.Parse(item.Value)).ToString())
                            .FontSize(6f);
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(gy._SysConfig.Unit)
                            .FontSize(6f);
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(lang.LunchBeforce)
                            .FontSize(6f);
                        double outValue3;
                        if (double.TryParse(UnitConverter.Converter(gy._SysConfig.Unit, item.Unit, double.Parse(item.Value)).ToString(), out outValue3))
                        {
                            // Flagging uses LunchBeforeMaxLimit and LunchBeforeMinLimit.
                            if (outValue3 > gy._User.LunchBeforeMaxLimit)
                            {
                                table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Red.Lighten4)
                                    .Padding(5f)
                                    .Text(lang.HighBloodSugar)
                                    .FontSize(6f);
                            }
                            else if (outValue3 < gy._User.LunchBeforeMinLimit)
                            {
                                table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Blue.Lighten4)
                                    .Padding(5f)
                                    .Text(lang.LowBloodSugar)
                                    .FontSize(6f);
                            }
                            else
                            {
                                table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4)
                                    .Padding(5f)
                                    .Text(lang.NormalBloodSugar)
                                    .FontSize(6f);
                            }
                        }
                        else
                        {
                            table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4)
                                .Padding(5f)
                                .Text("")
                                .FontSize(6f);
                        }
                        continue;
                    }
                    // The after-lunch window is tested only for readings that missed the three
                    // earlier windows. It uses the "lunch_after" tag and the lang.LunchAfter
                    // label.
                    if (time >= int.Parse(gy._User.LunchAfterStartTime.Replace(":", "")) && time <= int.Parse(gy._User.LunchAfterEndTime.Replace(":", "")))
                    {
                        if (!gy._Request.Tags.Contains("lunch_after"))
                            continue;
                        IContainer idCell4 = table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f);
                        idCell4.Text(item.Id.ToString()).FontSize(6f);
                        string DateTime5 = string.Empty;
                        if (gy._SysConfig.DateFormat == "US")
                        {
                            int month = item.Month;
                            int day = item.Day;
                            DateTime5 = month.ToString("00") + "/" + day.ToString("00") + "/" + item.Year + " " + item.Houre.ToString("00") + ":" + item.Minute.ToString("00");
                        }
                        else
                        {
                            int day = item.Day;
                            int month = item.Month;
                            DateTime5 = day.ToString("00") + "/" + month.ToString("00") + "/" + item.Year + " " + item.Houre.ToString("00") + ":" + item.Minute.ToString("00");
                        }
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(DateTime5)
                            .FontSize(6f);
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(UnitConverter.Converter(gy._SysConfig.Unit, item.Unit, double.Parse(item.Value)).ToString())
                            .FontSize(6f);
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(gy._SysConfig.Unit)
                            .FontSize(6f);
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(lang.LunchAfter)
                            .FontSize(6f);
                        double outValue4;
                        if (double.TryParse(UnitConverter.Converter(gy._SysConfig.Unit, item.Unit, double.Parse(item.Value)).ToString(), out outValue4))
                        {
                            // Flagging uses the LunchAfter limits, paired with this window.
                            if (outValue4 > gy._User.LunchAfterMaxLimit)
                            {
                                table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Red.Lighten4)
                                    .Padding(5f)
                                    .Text(lang.HighBloodSugar)
                                    .FontSize(6f);
                            }
                            else if (outValue4 < gy._User.LunchAfterMinLimit)
                            {
                                table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Blue.Lighten4)
                                    .Padding(5f)
                                    .Text(lang.LowBloodSugar)
                                    .FontSize(6f);
                            }
                            else
                            {
                                table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4)
                                    .Padding(5f)
                                    .Text(lang.NormalBloodSugar)
                                    .FontSize(6f);
                            }
                        }
                        else
                        {
                            table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4)
                                .Padding(5f)
                                .Text("")
                                .FontSize(6f);
                        }
                        continue;
                    }
                    // The before-dinner window uses the "dinner_beforce" tag, the
                    // lang.DinnerBeforce label and the DinnerBefore limits.
                    if (time >= int.Parse(gy._User.DinnerBeforeStartTime.Replace(":", "")) && time <= int.Parse(gy._User.DinnerBeforeEndTime.Replace(":", "")))
                    {
                        if (!gy._Request.Tags.Contains("dinner_beforce"))
                            continue;
                        IContainer idCell5 = table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f);
                        idCell5.Text(item.Id.ToString()).FontSize(6f);
                        string DateTime6 = string.Empty;
                        if (gy._SysConfig.DateFormat == "US")
                        {
                            int month = item.Month;
                            int day = item.Day;
                            DateTime6 = month.ToString("00") + "/" + day.ToString("00") + "/" + item.Year + " " + item.Houre.ToString("00") + ":" + item.Minute.ToString("00");
                        }
                        else
                        {
                            int day = item.Day;
                            int month = item.Month;
                            DateTime6 = day.ToString("00") + "/" + month.ToString("00") + "/" + item.Year + " " + item.Houre.ToString("00") + ":" + item.Minute.ToString("00");
                        }
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(DateTime6)
                            .FontSize(6f);
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(UnitConverter.Converter(gy._SysConfig.Unit, item.Unit, double.Parse(item.Value)).ToString())
                            .FontSize(6f);
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(gy._SysConfig.Unit)
                            .FontSize(6f);
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(lang.DinnerBeforce)
                            .FontSize(6f);
                        double outValue5;
                        if (double.TryParse(UnitConverter.Converter(gy._SysConfig.Unit, item.Unit, double.Parse(item.Value)).ToString(), out outValue5))
                        {
                            // The flag is compared against DinnerBeforeMaxLimit; a value equal to
                            // it is not above it.
                            if (outValue5 > gy._User.DinnerBeforeMaxLimit)
                            {
                                table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Red.Lighten4)
                                    .Padding(5f)
                                    .Text(lang.HighBloodSugar)
                                    .FontSize(6f);
                            }
                            else if (outValue5 < gy._User.DinnerBeforeMinLimit)
                            {
                                table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Blue.Lighten4)
                                    .Padding(5f)
                                    .Text(lang.LowBloodSugar)
                                    .FontSize(6f);
                            }
                            else
                            {
                                table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4)
                                    .Padding(5f)
                                    .Text(lang.NormalBloodSugar)
                                    .FontSize(6f);
                            }
                        }
                        else
                        {
                            table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4)
                                .Padding(5f)
                                .Text("")
                                .FontSize(6f);
                        }
                        continue;
                    }
                    // This is the last of the inline meal windows. A reading that misses it goes
                    // on to the night test and then to the no_flag fallback.
                    if (time >= int.Parse(gy._User.DinnerAfterStartTime.Replace(":", "")) && time <= int.Parse(gy._User.DinnerAfterEndTime.Replace(":", "")))
                    {
                        if (!gy._Request.Tags.Contains("dinner_after"))
                            continue;
                        IContainer idCell6 = table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f);
                        idCell6.Text(item.Id.ToString()).FontSize(6f);
                        string DateTime7 = string.Empty;
                        if (gy._SysConfig.DateFormat == "US")
                        {
                            int month = item.Month;
                            int day = item.Day;
                            DateTime7 = month.ToString("00") + "/" + day.ToString("00") + "/" + item.Year + " " + item.Houre.ToString("00") + ":" + item.Minute.ToString("00");
                        }
                        else
                        {
                            int day = item.Day;
                            int month = item.Month;
                            DateTime7 = day.ToString("00") + "/" + month.ToString("00") + "/" + item.Year + " " + item.Houre.ToString("00") + ":" + item.Minute.ToString("00");
                        }
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(DateTime7)
                            .FontSize(6f);
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(UnitConverter.Converter(gy._SysConfig.Unit, item.Unit, double.Parse(item.Value)).ToString())
                            .FontSize(6f);
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(gy._SysConfig.Unit)
                            .FontSize(6f);
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(lang.DinnerAfter)
                            .FontSize(6f);
                        double outValue6;
                        if (double.TryParse(UnitConverter.Converter(gy._SysConfig.Unit, item.Unit, double.Parse(item.Value)).ToString(), out outValue6))
                        {
                            // Flagging uses the DinnerAfter limits.
                            if (outValue6 > gy._User.DinnerAfterMaxLimit)
                            {
                                table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Red.Lighten4)
                                    .Padding(5f)
                                    .Text(lang.HighBloodSugar)
                                    .FontSize(6f);
                            }
                            else if (outValue6 < gy._User.DinnerAfterMinLimit)
                            {
                                table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Blue.Lighten4)
                                    .Padding(5f)
                                    .Text(lang.LowBloodSugar)
                                    .FontSize(6f);
                            }
                            else
                            {
                                table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4)
                                    .Padding(5f)
                                    .Text(lang.NormalBloodSugar)
                                    .FontSize(6f);
                            }
                        }
                        else
                        {
                            table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4)
                                .Padding(5f)
                                .Text("")
                                .FontSize(6f);
                        }
                        // Skips the night test and the fallback for a reading already written as
                        // after dinner.
                        continue;
                    }
                    // Unlike the meal windows, night membership is decided by TimeSlot.Contains.
                    // It gets the hhmm integer and the user's NightStartTime and NightEndTime
                    // strings as stored, colons included, instead of the inline integer comparison
                    // used above.
                    if (TimeSlot.Contains(time, gy._User.NightStartTime, gy._User.NightEndTime))
                    {
                        // Night rows are shown under the "sleep" tag.
                        if (!gy._Request.Tags.Contains("sleep"))
                            continue;
                        IContainer idCell7 = table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f);
                        idCell7.Text(item.Id.ToString()).FontSize(6f);
                        string DateTime8 = string.Empty;
                        if (gy._SysConfig.DateFormat == "US")
                        {
                            int month = item.Month;
                            int day = item.Day;
                            DateTime8 = month.ToString("00") + "/" + day.ToString("00") + "/" + item.Year + " " + item.Houre.ToString("00") + ":" + item.Minute.ToString("00");
                        }
                        else
                        {
                            int day = item.Day;
                            int month = item.Month;
                            DateTime8 = day.ToString("00") + "/" + month.ToString("00") + "/" + item.Year + " " + item.Houre.ToString("00") + ":" + item.Minute.ToString("00");
                        }
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(DateTime8)
                            .FontSize(6f);
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(UnitConverter.Converter(gy._SysConfig.Unit, item.Unit, double.Parse(item.Value)).ToString())
                            .FontSize(6f);
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(gy._SysConfig.Unit)
                            .FontSize(6f);
                        // The night period's label is lang.SleepBeforce, paired with the "sleep"
                        // tag and the Night limits.
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(lang.SleepBeforce)
                            .FontSize(6f);
                        double outValue7;
                        if (double.TryParse(UnitConverter.Converter(gy._SysConfig.Unit, item.Unit, double.Parse(item.Value)).ToString(), out outValue7))
                        {
                            // Flagging uses NightMaxLimit and NightMinLimit.
                            if (outValue7 > gy._User.NightMaxLimit)
                            {
                                table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Red.Lighten4)
                                    .Padding(5f)
                                    .Text(lang.HighBloodSugar)
                                    .FontSize(6f);
                            }
                            else if (outValue7 < gy._User.NightMinLimit)
                            {
                                table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Blue.Lighten4)
                                    .Padding(5f)
                                    .Text(lang.LowBloodSugar)
                                    .FontSize(6f);
                            }
                            else
                            {
                                table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4)
                                    .Padding(5f)
                                    .Text(lang.NormalBloodSugar)
                                    .FontSize(6f);
                            }
                        }
                        else
                        {
                            table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4)
                                .Padding(5f)
                                .Text("")
                                .FontSize(6f);
                        }
                        // Keeps a night reading out of the no_flag fallback that follows.
                        continue;
                    }
                    // This catches any reading that lies in no period. It applies only
                    // when "no_flag" is requested; otherwise the reading is left out. The flag
                    // uses the OverRange limits instead of a period's limits.
                    if (gy._Request.Tags.Contains("no_flag"))
                    {
                        // The fallback row keeps the same six-cell layout, with lang.NoFlag in the
                        // label column. No continue is needed after this block because it is the
                        // last step of the loop body.
                        IContainer idCell8 = table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f);
                        idCell8.Text(item.Id.ToString()).FontSize(6f);
                        string DateTime9 = string.Empty;
                        if (gy._SysConfig.DateFormat == "US")
                        {
                            int month = item.Month;
                            int day = item.Day;
                            DateTime9 = month.ToString("00") + "/" + day.ToString("00") + "/" + item.Year + " " + item.Houre.ToString("00") + ":" + item.Minute.ToString("00");
                        }
                        else
                        {
                            int day = item.Day;
                            int month = item.Month;
                            DateTime9 = day.ToString("00") + "/" + month.ToString("00") + "/" + item.Year + " " + item.Houre.ToString("00") + ":" + item.Minute.ToString("00");
                        }
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(DateTime9)
                            .FontSize(6f);
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(UnitConverter.Converter(gy._SysConfig.Unit, item.Unit, double.Parse(item.Value)).ToString())
                            .FontSize(6f);
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(gy._SysConfig.Unit)
                            .FontSize(6f);
                        // lang.NoFlag marks readings whose time fell in none of the user's
                        // windows.
                        table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f)
                            .Text(lang.NoFlag)
                            .FontSize(6f);
                        double outValue8;
                        if (double.TryParse(UnitConverter.Converter(gy._SysConfig.Unit, item.Unit, double.Parse(item.Value)).ToString(), out outValue8))
                        {
                            // With OverRange limits of 70 and 180, a reading outside every window
                            // with value 250 is flagged red, 50 blue and 100 green.
                            if (outValue8 > gy._User.OverRangeMaxLimit)
                            {
                                table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Red.Lighten4)
                                    .Padding(5f)
                                    .Text(lang.HighBloodSugar)
                                    .FontSize(6f);
                            }
                            else if (outValue8 < gy._User.OverRangeMinLimit)
                            {
                                table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Blue.Lighten4)
                                    .Padding(5f)
                                    .Text(lang.LowBloodSugar)
                                    .FontSize(6f);
                            }
                            else
                            {
                                table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4)
                                    .Padding(5f)
                                    .Text(lang.NormalBloodSugar)
                                    .FontSize(6f);
                            }
                        }
                        else
                        {
                            // Green with no text; this cell only completes the row when the
                            // converted value does not parse back.
                            table.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Background(Colors.Green.Lighten4)
                                .Padding(5f)
                                .Text("")
                                .FontSize(6f);
                        }
                    }
                }
            }
        }
    }
}
