/*
 * Serves one user's glucose readings through authenticated HTTP endpoints: a report builder, plus
 * adding, updating and deleting single readings. Every action first looks up the caller's user row
 * by the identity name, then reads or writes meter_data rows tied to that user's id. The report
 * action also reads the system_config row for the display unit. It selects readings by a numeric
 * date key, places each in a time window by its hour and minute, converts it to the system unit
 * and rates it against that window's limits. It then derives percentages and summary statistics
 * from every reading it kept. Readings are stored in the unit they were entered with, and
 * conversion happens only when a report is built.
 */
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Http.Headers;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using TalvoDor.SmartGlyc.BasicUtlis;
using TalvoDor.SmartGlyc.Database.SQLiteUtlis;
using TalvoDor.SmartGlyc.Models.Database;
using TalvoDor.SmartGlyc.Models.FontEnd;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalvoDor.SmartGlyc.Controllers
{
    /// <summary>
    /// ApiController makes complex parameters such as RequestReport bind from the request body, and
    /// it answers an invalid model with 400 before the action runs. The route token resolves to
    /// "ReportData", so every action path below starts there, and the report itself is a POST to
    /// that base path.
    /// </summary>
    [ApiController]
    [Route("[controller]")]
    public class ReportDataController : ControllerBase
    {

        private readonly ILogger<ReportDataController> _logger;

        public ReportDataController(ILogger<ReportDataController> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Builds one report for the caller from their readings. Each reading is put into the first
        /// meal or night window that contains its time, and kept only if that window's tag was
        /// requested. Each reading is then checked against that window's limits. Readings that
        /// fall into no window go to NoFlag, but only when "no_flag" is requested.
        /// </summary>
        [HttpPost]
        [Microsoft.AspNetCore.Authorization.Authorize]
        public IActionResult Get(RequestReport requestReport)
        {
            // Authorize on the action means the request carries an authenticated principal. Its
            // Name is the only key used to find the user row, so the name claim has to equal a
            // stored username.
            string username = User.Identity?.Name;
            // The user row supplies the id that filters readings, and every window's start and end
            // time with its min and max limits.
            var user = ConfigDBConnection.Query<User>("SELECT * FROM \"user\" WHERE username = ?", username).FirstOrDefault();
            // Only the first system_config row is read. Its Unit sets the unit of every value,
            // limit and statistic in the report, and it picks which A1C formula runs further down.
            var SystemConfig = ConfigDBConnection.Query<SystemConfig>("SELECT * FROM \"system_config\"").FirstOrDefault();
            // The limits are compared with readings converted to the system unit.
            user.ConvertLimits(SystemConfig.Unit);
            // All eight lists start empty, so the Count sum further down and the serialized report
            // see empty lists rather than null when no reading lands in a window.
            ReportDTO report = new ReportDTO
            {
                BreakfastBeforceData = new List<ReportDataDTO>(),
                BreakfastAfterData = new List<ReportDataDTO>(),
                LunchBeforceData = new List<ReportDataDTO>(),
                LunchAfterData = new List<ReportDataDTO>(),
                DinnerBeforceData = new List<ReportDataDTO>(),
                DinnerAfterData = new List<ReportDataDTO>(),
                SleepBeforceData = new List<ReportDataDTO>(),
                NoFlagData = new List<ReportDataDTO>(),
            };
            // These three counters split the readings whose value parsed. Each such reading raises
            // exactly one of them, chosen by its window's limits.
            int upperLimited = 0;
            int belowLimited = 0;
            int normalLimited = 0;
            // Both branches overwrite totalDays with the number of distinct days that have
            // readings, and it later divides total.
            int totalDays = 0;
            // Converterd collects, in the system unit, the converted value of every kept reading
            // whose value parsed. It is the only input to the average, the deviation and the A1C.
            List<double> Converterd = new List<double>();

            // Only the exact string "past" selects the rolling range of recent days. Any other
            // QueryMode, null included, takes the StartDate/EndDate branch.
            if (requestReport.QueryMode == "past")
            {

                // The range starts QueryDays days before the server's current local time. Only its
                // calendar date is used below.
                var datetime1 = DateTime.Now.AddDays(-requestReport.QueryDays);
                var datetime2 = DateTime.Now;
                // The key packs a date into one sortable integer. Month and day each stay under
                // 100, so month 12 and day 31 add 1231 to year times 10000, and keys compare in
                // calendar order.
                var date1 = datetime1.Year * 10000 + datetime1.Month * 100 + datetime1.Day;
                var date2 = datetime2.Year * 10000 + datetime2.Month * 100 + datetime2.Day;
                // BETWEEN includes both ends, so a QueryDays of 7 covers eight calendar days,
                // today included. SQL computes the key per row from the stored year, month and day
                // columns, and the "user" column limits rows to the caller.
                var filltermeterdatas = ConfigDBConnection.Query<MeterData>("SELECT * FROM meter_data WHERE (year * 10000 + month * 100 + day) BETWEEN ? AND ? AND \"user\" = ?",
                    date1, date2, user.Id
                );
                // totalDays counts the distinct calendar days among the matched readings, not the
                // days in the range: readings on three of eight days give 3.
                totalDays = filltermeterdatas.GroupBy(m => new { m.Year, m.Month, m.Day }).Select(g => g.First()).ToList().Count;
                foreach (MeterData meterData in filltermeterdatas)
                {

                    // Hour and minute are zero-padded and joined, so 7:05 becomes "0705" and then
                    // 705. The window bounds take the same form when the colon is dropped ("07:00"
                    // becomes 700), so plain integer comparison orders times within one day.
                    int currtTimePoint = int.Parse((meterData.Houre.ToString("00") + meterData.Minute.ToString("00")));
                    // The windows are tested in this fixed order and the first match wins. A
                    // reading in an overlapping window goes to whichever window comes first. If a
                    // window's tag is not requested, its readings are left out. Bounds are
                    // inclusive at both ends; the night window may run across midnight.
                    if (currtTimePoint >= int.Parse(user.BreakfastBeforeStartTime.Replace(":", "")) && currtTimePoint <= int.Parse(user.BreakfastBeforeEndTime.Replace(":", "")))
                    {
                        // continue ends all work on this reading. It is not tried against later
                        // windows, and it does not go to NoFlag even when "no_flag" is requested.
                        if (!requestReport.Tags.Contains("breakfast_beforce"))
                            continue;
                        // Each kept reading becomes one ReportDataDTO. Its ID is the stored row
                        // id, which is the value updateLog and deleteLog look rows up by.
                        var reportdata = new ReportDataDTO();
                        reportdata.ID = meterData.Id;
                        // Month and day are not zero-padded while hour and minute are, so month 3,
                        // day 7 at 7:05 appears as year-3-7 07:05.
                        reportdata.Datetime = $"{meterData.Year}-{meterData.Month}-{meterData.Day} {meterData.Houre.ToString("00")}:{meterData.Minute.ToString("00")}";
                        // The unit shown is the system unit, because Value below is converted into
                        // it.
                        reportdata.Unit = SystemConfig.Unit;
                        reportdata.Flag = "BreakfastBefore";
                        reportdata.Note = meterData.Note;
                        // If the stored Value text does not parse as a double, the entry is still
                        // added below, with no Value or Status set here. It adds nothing to
                        // Converterd or to the counters, but it still counts in total.
                        if (double.TryParse(meterData.Value, out double num))
                        {
                            // The system unit is passed first and the reading's own stored unit
                            // second. The result is the number that every limit check, list entry
                            // and statistic uses.
                            reportdata.Value = UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num);
                            // Converterd receives the same converted number as Value, so the
                            // statistics use the same system-unit figures as the listed entries.
                            Converterd.Add(UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num));
                            // A value equal to a limit counts as Normal. With limits 70 and 130, a
                            // value of 130 is Normal, 130.1 is TooHigh and 69.9 is TooLow.
                            if (reportdata.Value > user.BreakfastBeforeMaxLimit)
                            {
                                reportdata.Status = "TooHigh";
                                upperLimited++;
                            }
                            else if (reportdata.Value < user.BreakfastBeforeMinLimit)
                            {
                                reportdata.Status = "TooLow";
                                belowLimited++;
                            }
                            else
                            {
                                reportdata.Status = "Normal";
                                normalLimited++;
                            }
                        }
                        // Settings records the limits applied as "min~max", for example "70~130".
                        // It is set even when the value did not parse.
                        reportdata.Settings = $"{user.BreakfastBeforeMinLimit}~{user.BreakfastBeforeMaxLimit}";
                        report.BreakfastBeforceData.Add(reportdata);
                    }


                    else if (currtTimePoint >= int.Parse(user.BreakfastAfterStartTime.Replace(":", "")) && currtTimePoint <= int.Parse(user.BreakfastAfterEndTime.Replace(":", "")))
                    {
                        // This breakfast-after window is tested only when the time fell outside
                        // the breakfast-before window, and it needs the "breakfast_after" tag.
                        if (!requestReport.Tags.Contains("breakfast_after"))
                            continue;
                        var reportdata = new ReportDataDTO();
                        reportdata.ID = meterData.Id;
                        reportdata.Datetime = $"{meterData.Year}-{meterData.Month}-{meterData.Day} {meterData.Houre.ToString("00")}:{meterData.Minute.ToString("00")}:00";
                        reportdata.Unit = SystemConfig.Unit;
                        reportdata.Flag = "BreakfastAfter";
                        reportdata.Note = meterData.Note;
                        if (double.TryParse(meterData.Value, out double num))
                        {
                            reportdata.Value = UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num);
                            Converterd.Add(UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num));
                            // The checks are against the BreakfastAfter limits, with the same
                            // inclusive bounds as every other window.
                            if (reportdata.Value > user.BreakfastAfterMaxLimit)
                            {
                                reportdata.Status = "TooHigh";
                                upperLimited++;
                            }
                            else if (reportdata.Value < user.BreakfastAfterMinLimit)
                            {
                                reportdata.Status = "TooLow";
                                belowLimited++;
                            }
                            else
                            {
                                reportdata.Status = "Normal";
                                normalLimited++;
                            }
                        }
                        // The Settings text shows the BreakfastAfter pair, so a client can show
                        // which limits produced the Status.
                        reportdata.Settings = $"{user.BreakfastAfterMinLimit}~{user.BreakfastAfterMaxLimit}";
                        report.BreakfastAfterData.Add(reportdata);
                    }


                    else if (currtTimePoint >= int.Parse(user.LunchBeforeStartTime.Replace(":", "")) && currtTimePoint <= int.Parse(user.LunchBeforeEndTime.Replace(":", "")))
                    {
                        // This window is reached only when both breakfast windows missed. Its tag
                        // is spelled "lunch_beforce", and a request must use that exact spelling.
                        if (!requestReport.Tags.Contains("lunch_beforce"))
                            continue;
                        var reportdata = new ReportDataDTO();
                        reportdata.ID = meterData.Id;
                        reportdata.Datetime = $"{meterData.Year}-{meterData.Month}-{meterData.Day} {meterData.Houre.ToString("00")}:{meterData.Minute.ToString("00")}:00";
                        reportdata.Unit = SystemConfig.Unit;
                        reportdata.Flag = "LunchBefore";
                        reportdata.Note = meterData.Note;
                        if (double.TryParse(meterData.Value, out double num))
                        {
                            reportdata.Value = UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num);
                            Converterd.Add(UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num));
                            // The checks are against the LunchBefore limits. The max test runs
                            // first, then the min test, and anything left is Normal.
                            if (reportdata.Value > user.LunchBeforeMaxLimit)
                            {
                                reportdata.Status = "TooHigh";
                                upperLimited++;
                            }
                            else if (reportdata.Value < user.LunchBeforeMinLimit)
                            {
                                reportdata.Status = "TooLow";
                                belowLimited++;
                            }
                            else
                            {
                                reportdata.Status = "Normal";
                                normalLimited++;
                            }
                        }
                        reportdata.Settings = $"{user.LunchBeforeMinLimit}~{user.LunchBeforeMaxLimit}";

                        report.LunchBeforceData.Add(reportdata);
                    }


                    else if (currtTimePoint >= int.Parse(user.LunchAfterStartTime.Replace(":", "")) && currtTimePoint <= int.Parse(user.LunchAfterEndTime.Replace(":", "")))
                    {
                        // Reached only when the three earlier windows missed. The tag is
                        // "lunch_after".
                        if (!requestReport.Tags.Contains("lunch_after"))
                            continue;
                        var reportdata = new ReportDataDTO();
                        reportdata.ID = meterData.Id;
                        reportdata.Datetime = $"{meterData.Year}-{meterData.Month}-{meterData.Day} {meterData.Houre.ToString("00")}:{meterData.Minute.ToString("00")}:00";
                        reportdata.Unit = SystemConfig.Unit;
                        reportdata.Flag = "LunchAfter";
                        reportdata.Note = meterData.Note;
                        if (double.TryParse(meterData.Value, out double num))
                        {
                            reportdata.Value = UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num);
                            Converterd.Add(UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num));
                            // The checks are against the LunchAfter limits, each rated reading
                            // raising one of the three shared counters.
                            if (reportdata.Value > user.LunchAfterMaxLimit)
                            {
                                reportdata.Status = "TooHigh";
                                upperLimited++;
                            }
                            else if (reportdata.Value < user.LunchAfterMinLimit)
                            {
                                reportdata.Status = "TooLow";
                                belowLimited++;
                            }
                            else
                            {
                                reportdata.Status = "Normal";
                                normalLimited++;
                            }
                        }
                        reportdata.Settings = $"{user.LunchAfterMinLimit}~{user.LunchAfterMaxLimit}";

                        report.LunchAfterData.Add(reportdata);
                    }

                    else if (currtTimePoint >= int.Parse(user.DinnerBeforeStartTime.Replace(":", "")) && currtTimePoint <= int.Parse(user.DinnerBeforeEndTime.Replace(":", "")))
                    {
                        // Reached only when all four breakfast and lunch windows missed. The tag
                        // is "dinner_beforce", spelled as written.
                        if (!requestReport.Tags.Contains("dinner_beforce"))
                            continue;
                        var reportdata = new ReportDataDTO();
                        reportdata.ID = meterData.Id;
                        reportdata.Datetime = $"{meterData.Year}-{meterData.Month}-{meterData.Day} {meterData.Houre.ToString("00")}:{meterData.Minute.ToString("00")}:00";
                        reportdata.Unit = SystemConfig.Unit;
                        reportdata.Flag = "DinnerBefore";
                        reportdata.Note = meterData.Note;
                        if (double.TryParse(meterData.Value, out double num))
                        {
                            reportdata.Value = UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num);
                            Converterd.Add(UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num));
                            // The checks are against the DinnerBefore limits.
                            if (reportdata.Value > user.DinnerBeforeMaxLimit)
                            {
                                reportdata.Status = "TooHigh";
                                upperLimited++;
                            }
                            else if (reportdata.Value < user.DinnerBeforeMinLimit)
                            {
                                reportdata.Status = "TooLow";
                                belowLimited++;
                            }
                            else
                            {
                                reportdata.Status = "Normal";
                                normalLimited++;
                            }
                        }
                        reportdata.Settings = $"{user.DinnerBeforeMinLimit}~{user.DinnerBeforeMaxLimit}";

                        report.DinnerBeforceData.Add(reportdata);
                    }

                    else if (currtTimePoint >= int.Parse(user.DinnerAfterStartTime.Replace(":", "")) && currtTimePoint <= int.Parse(user.DinnerAfterEndTime.Replace(":", "")))
                    {
                        // The last meal window, tested after the five before it. The tag is
                        // "dinner_after".
                        if (!requestReport.Tags.Contains("dinner_after"))
                            continue;
                        var reportdata = new ReportDataDTO();
                        reportdata.ID = meterData.Id;
                        reportdata.Datetime = $"{meterData.Year}-{meterData.Month}-{meterData.Day} {meterData.Houre.ToString("00")}:{meterData.Minute.ToString("00")}:00";
                        reportdata.Unit = SystemConfig.Unit;
                        reportdata.Flag = "DinnerAfter";
                        reportdata.Note = meterData.Note;
                        if (double.TryParse(meterData.Value, out double num))
                        {
                            reportdata.Value = UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num);
                            Converterd.Add(UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num));
                            // The checks are against the DinnerAfter limits.
                            if (reportdata.Value > user.DinnerAfterMaxLimit)
                            {
                                reportdata.Status = "TooHigh";
                                upperLimited++;
                            }
                            else if (reportdata.Value < user.DinnerAfterMinLimit)
                            {
                                reportdata.Status = "TooLow";
                                belowLimited++;
                            }
                            else
                            {
                                reportdata.Status = "Normal";
                                normalLimited++;
                            }
                        }
                        reportdata.Settings = $"{user.DinnerAfterMinLimit}~{user.DinnerAfterMaxLimit}";

                        report.DinnerAfterData.Add(reportdata);
                    }

                    else if (TimeSlot.Contains(currtTimePoint, user.NightStartTime, user.NightEndTime))
                    {
                        // The night window is tested after all six meal windows. Its stored start
                        // and end strings go to TimeSlot.Contains as they are, instead of the
                        // colon-stripped integers used for the meal windows. It needs the "sleep"
                        // tag.
                        if (!requestReport.Tags.Contains("sleep"))
                            continue;
                        var reportdata = new ReportDataDTO();
                        reportdata.ID = meterData.Id;
                        reportdata.Datetime = $"{meterData.Year}-{meterData.Month}-{meterData.Day} {meterData.Houre.ToString("00")}:{meterData.Minute.ToString("00")}:00";
                        reportdata.Unit = SystemConfig.Unit;
                        // Night readings go to SleepBeforceData and carry Flag "Night".
                        reportdata.Flag = "Night";
                        reportdata.Note = meterData.Note;
                        if (double.TryParse(meterData.Value, out double num))
                        {
                            reportdata.Value = UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num);
                            Converterd.Add(UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num));
                            // The checks are against the Night limits.
                            if (reportdata.Value > user.NightMaxLimit)
                            {
                                reportdata.Status = "TooHigh";
                                upperLimited++;
                            }
                            else if (reportdata.Value < user.NightMinLimit)
                            {
                                reportdata.Status = "TooLow";
                                belowLimited++;
                            }
                            else
                            {
                                reportdata.Status = "Normal";
                                normalLimited++;
                            }
                        }
                        reportdata.Settings = $"{user.NightMinLimit}~{user.NightMaxLimit}";
                        report.SleepBeforceData.Add(reportdata);
                    }

                    else if (requestReport.Tags.Contains("no_flag"))
                    {
                        // Reached only for times outside all seven windows, and only when
                        // "no_flag" was requested. Otherwise such a reading is skipped and leaves
                        // no entry.
                        var reportdata = new ReportDataDTO();
                        reportdata.ID = meterData.Id;
                        reportdata.Datetime = $"{meterData.Year}-{meterData.Month}-{meterData.Day} {meterData.Houre.ToString("00")}:{meterData.Minute.ToString("00")}:00";
                        reportdata.Unit = SystemConfig.Unit;
                        reportdata.Flag = "NoFlag";
                        reportdata.Note = meterData.Note;
                        if (double.TryParse(meterData.Value, out double num))
                        {
                            reportdata.Value = UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num);
                            Converterd.Add(UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num));
                            // Readings in no window are rated against the OverRange limits, the
                            // same pair used for the chart bounds below.
                            if (reportdata.Value > user.OverRangeMaxLimit)
                            {
                                reportdata.Status = "TooHigh";
                                upperLimited++;
                            }
                            else if (reportdata.Value < user.OverRangeMinLimit)
                            {
                                reportdata.Status = "TooLow";
                                belowLimited++;
                            }
                            else
                            {
                                reportdata.Status = "Normal";
                                normalLimited++;
                            }
                        }
                        reportdata.Settings = $"{user.OverRangeMinLimit}~{user.OverRangeMaxLimit}";
                        report.NoFlagData.Add(reportdata);
                    }
                }
            }


            else
            {
                // StartDate and EndDate go through DateTime.Parse, which uses the server's current
                // culture. A string it cannot read throws FormatException, and the request fails
                // before any query runs.
                var TargetDatetime1 = DateTime.Parse(requestReport.StartDate);
                var TargetDatetime2 = DateTime.Parse(requestReport.EndDate);
                // Only the calendar date of each bound goes into the key, so any time of day in
                // StartDate or EndDate has no effect.
                var Targetdate1 = TargetDatetime1.Year * 10000 + TargetDatetime1.Month * 100 + TargetDatetime1.Day;
                var Targetdate2 = TargetDatetime2.Year * 10000 + TargetDatetime2.Month * 100 + TargetDatetime2.Day;
                totalDays = (int)Math.Floor((TargetDatetime2 - TargetDatetime1).TotalDays);
                // The key range is inclusive, as in the "past" branch: a start and end on the same
                // day select that one day.
                var meterdatas = ConfigDBConnection.Query<MeterData>("SELECT * FROM meter_data WHERE (year * 10000 + month * 100 + day) BETWEEN ? AND ? AND \"user\" = ? ",
                    Targetdate1, Targetdate2, user.Id
                );
                // As in the "past" branch, totalDays becomes the number of distinct days that have
                // readings.
                totalDays = meterdatas.GroupBy(m => new { m.Year, m.Month, m.Day }).Select(g => g.First()).ToList().Count;
                // This loop repeats the window logic of the "past" branch step for step. A change
                // to one branch needs the same change in the other, or the two modes will sort and
                // rate readings differently.
                foreach (MeterData meterData in meterdatas)
                {

                    int currtTimePoint = int.Parse((meterData.Houre.ToString("00") + meterData.Minute.ToString("00")));
                    if (currtTimePoint >= int.Parse(user.BreakfastBeforeStartTime.Replace(":", "")) && currtTimePoint <= int.Parse(user.BreakfastBeforeEndTime.Replace(":", "")))
                    {
                        // As above, a reading in the breakfast-before window is dropped entirely
                        // without the "breakfast_beforce" tag.
                        if (!requestReport.Tags.Contains("breakfast_beforce"))
                            continue;
                        var reportdata = new ReportDataDTO();
                        reportdata.ID = meterData.Id;
                        reportdata.Datetime = $"{meterData.Year}-{meterData.Month}-{meterData.Day} {meterData.Houre.ToString("00")}:{meterData.Minute.ToString("00")}";
                        reportdata.Unit = SystemConfig.Unit;
                        reportdata.Flag = "BreakfastBefore";
                        reportdata.Note = meterData.Note;
                        if (double.TryParse(meterData.Value, out double num))
                        {
                            // The reading is converted into the system unit before being rated
                            // against the BreakfastBefore limits.
                            reportdata.Value = UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num);
                            Converterd.Add(UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num));
                            if (reportdata.Value > user.BreakfastBeforeMaxLimit)
                            {
                                reportdata.Status = "TooHigh";
                                upperLimited++;
                            }
                            else if (reportdata.Value < user.BreakfastBeforeMinLimit)
                            {
                                reportdata.Status = "TooLow";
                                belowLimited++;
                            }
                            else
                            {
                                reportdata.Status = "Normal";
                                normalLimited++;
                            }
                        }
                        reportdata.Settings = $"{user.BreakfastBeforeMinLimit}~{user.BreakfastBeforeMaxLimit}";
                        report.BreakfastBeforceData.Add(reportdata);
                    }


                    else if (currtTimePoint >= int.Parse(user.BreakfastAfterStartTime.Replace(":", "")) && currtTimePoint <= int.Parse(user.BreakfastAfterEndTime.Replace(":", "")))
                    {
                        // The "breakfast_after" tag gates this window.
                        if (!requestReport.Tags.Contains("breakfast_after"))
                            continue;
                        var reportdata = new ReportDataDTO();
                        reportdata.ID = meterData.Id;
                        reportdata.Datetime = $"{meterData.Year}-{meterData.Month}-{meterData.Day} {meterData.Houre.ToString("00")}:{meterData.Minute.ToString("00")}:00";
                        reportdata.Unit = SystemConfig.Unit;
                        reportdata.Flag = "BreakfastAfter";
                        reportdata.Note = meterData.Note;
                        if (double.TryParse(meterData.Value, out double num))
                        {
                            reportdata.Value = UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num);
                            Converterd.Add(UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num));
                            if (reportdata.Value > user.BreakfastAfterMaxLimit)
                            {
                                reportdata.Status = "TooHigh";
                                upperLimited++;
                            }
                            else if (reportdata.Value < user.BreakfastAfterMinLimit)
                            {
                                reportdata.Status = "TooLow";
                                belowLimited++;
                            }
                            else
                            {
                                reportdata.Status = "Normal";
                                normalLimited++;
                            }
                        }
                        reportdata.Settings = $"{user.BreakfastAfterMinLimit}~{user.BreakfastAfterMaxLimit}";
                        report.BreakfastAfterData.Add(reportdata);
                    }
                    else if (currtTimePoint >= int.Parse(user.LunchBeforeStartTime.Replace(":", "")) && currtTimePoint <= int.Parse(user.LunchBeforeEndTime.Replace(":", "")))
                    {
                        // The "lunch_beforce" tag gates this window.
                        if (!requestReport.Tags.Contains("lunch_beforce"))
                            continue;
                        var reportdata = new ReportDataDTO();
                        reportdata.ID = meterData.Id;
                        reportdata.Datetime = $"{meterData.Year}-{meterData.Month}-{meterData.Day} {meterData.Houre.ToString("00")}:{meterData.Minute.ToString("00")}:00";
                        reportdata.Unit = SystemConfig.Unit;
                        reportdata.Flag = "LunchBefore";
                        reportdata.Note = meterData.Note;
                        if (double.TryParse(meterData.Value, out double num))
                        {
                            reportdata.Value = UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num);
                            Converterd.Add(UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num));
                            if (reportdata.Value > user.LunchBeforeMaxLimit)
                            {
                                reportdata.Status = "TooHigh";
                                upperLimited++;
                            }
                            else if (reportdata.Value < user.LunchBeforeMinLimit)
                            {
                                reportdata.Status = "TooLow";
                                belowLimited++;
                            }
                            else
                            {
                                reportdata.Status = "Normal";
                                normalLimited++;
                            }
                        }
                        reportdata.Settings = $"{user.LunchBeforeMinLimit}~{user.LunchBeforeMaxLimit}";

                        report.LunchBeforceData.Add(reportdata);
                    }


                    else if (currtTimePoint >= int.Parse(user.LunchAfterStartTime.Replace(":", "")) && currtTimePoint <= int.Parse(user.LunchAfterEndTime.Replace(":", "")))
                    {
                        // The "lunch_after" tag gates this window.
                        if (!requestReport.Tags.Contains("lunch_after"))
                            continue;
                        var reportdata = new ReportDataDTO();
                        reportdata.ID = meterData.Id;
                        reportdata.Datetime = $"{meterData.Year}-{meterData.Month}-{meterData.Day} {meterData.Houre.ToString("00")}:{meterData.Minute.ToString("00")}:00";
                        reportdata.Unit = SystemConfig.Unit;
                        reportdata.Flag = "LunchAfter";
                        reportdata.Note = meterData.Note;
                        if (double.TryParse(meterData.Value, out double num))
                        {
                            reportdata.Value = UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num);
                            Converterd.Add(UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num));
                            if (reportdata.Value > user.LunchAfterMaxLimit)
                            {
                                reportdata.Status = "TooHigh";
                                upperLimited++;
                            }
                            else if (reportdata.Value < user.LunchAfterMinLimit)
                            {
                                reportdata.Status = "TooLow";
                                belowLimited++;
                            }
                            else
                            {
                                reportdata.Status = "Normal";
                                normalLimited++;
                            }
                        }
                        reportdata.Settings = $"{user.LunchAfterMinLimit}~{user.LunchAfterMaxLimit}";
                        report.LunchAfterData.Add(reportdata);
                    }

                    else if (currtTimePoint >= int.Parse(user.DinnerBeforeStartTime.Replace(":", "")) && currtTimePoint <= int.Parse(user.DinnerBeforeEndTime.Replace(":", "")))
                    {
                        // The "dinner_beforce" tag gates this window.
                        if (!requestReport.Tags.Contains("dinner_beforce"))
                            continue;
                        var reportdata = new ReportDataDTO();
                        reportdata.ID = meterData.Id;
                        reportdata.Datetime = $"{meterData.Year}-{meterData.Month}-{meterData.Day} {meterData.Houre.ToString("00")}:{meterData.Minute.ToString("00")}:00";
                        reportdata.Unit = SystemConfig.Unit;
                        reportdata.Flag = "DinnerBefore";
                        reportdata.Note = meterData.Note;
                        if (double.TryParse(meterData.Value, out double num))
                        {
                            reportdata.Value = UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num);
                            Converterd.Add(UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num));
                            if (reportdata.Value > user.DinnerBeforeMaxLimit)
                            {
                                reportdata.Status = "TooHigh";
                                upperLimited++;
                            }
                            else if (reportdata.Value < user.DinnerBeforeMinLimit)
                            {
                                reportdata.Status = "TooLow";
                                belowLimited++;
                            }
                            else
                            {
                                reportdata.Status = "Normal";
                                normalLimited++;
                            }
                        }
                        reportdata.Settings = $"{user.DinnerBeforeMinLimit}~{user.DinnerBeforeMaxLimit}";

                        report.DinnerBeforceData.Add(reportdata);
                    }

                    else if (currtTimePoint >= int.Parse(user.DinnerAfterStartTime.Replace(":", "")) && currtTimePoint <= int.Parse(user.DinnerAfterEndTime.Replace(":", "")))
                    {
                        // The "dinner_after" tag gates this window.
                        if (!requestReport.Tags.Contains("dinner_after"))
                            continue;
                        var reportdata = new ReportDataDTO();
                        reportdata.ID = meterData.Id;
                        reportdata.Datetime = $"{meterData.Year}-{meterData.Month}-{meterData.Day} {meterData.Houre.ToString("00")}:{meterData.Minute.ToString("00")}:00";
                        reportdata.Unit = SystemConfig.Unit;
                        reportdata.Flag = "DinnerAfter";
                        reportdata.Note = meterData.Note;
                        if (double.TryParse(meterData.Value, out double num))
                        {
                            reportdata.Value = UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num);
                            Converterd.Add(UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num));
                            if (reportdata.Value > user.DinnerAfterMaxLimit)
                            {
                                reportdata.Status = "TooHigh";
                                upperLimited++;
                            }
                            else if (reportdata.Value < user.DinnerAfterMinLimit)
                            {
                                reportdata.Status = "TooLow";
                                belowLimited++;
                            }
                            else
                            {
                                reportdata.Status = "Normal";
                                normalLimited++;
                            }
                        }
                        reportdata.Settings = $"{user.DinnerAfterMinLimit}~{user.DinnerAfterMaxLimit}";
                        report.DinnerAfterData.Add(reportdata);
                    }

                    else if (TimeSlot.Contains(currtTimePoint, user.NightStartTime, user.NightEndTime))
                    {
                        // The night window is tested last and gated by the "sleep" tag.
                        if (!requestReport.Tags.Contains("sleep"))
                            continue;
                        var reportdata = new ReportDataDTO();
                        reportdata.ID = meterData.Id;
                        reportdata.Datetime = $"{meterData.Year}-{meterData.Month}-{meterData.Day} {meterData.Houre.ToString("00")}:{meterData.Minute.ToString("00")}:00";
                        reportdata.Unit = SystemConfig.Unit;
                        reportdata.Flag = "Night";
                        reportdata.Note = meterData.Note;
                        if (double.TryParse(meterData.Value, out double num))
                        {
                            reportdata.Value = UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num);
                            Converterd.Add(UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num));
                            if (reportdata.Value > user.NightMaxLimit)
                            {
                                reportdata.Status = "TooHigh";
                                upperLimited++;
                            }
                            else if (reportdata.Value < user.NightMinLimit)
                            {
                                reportdata.Status = "TooLow";
                                belowLimited++;
                            }
                            else
                            {
                                reportdata.Status = "Normal";
                                normalLimited++;
                            }
                        }
                        reportdata.Settings = $"{user.NightMinLimit}~{user.NightMaxLimit}";
                        report.SleepBeforceData.Add(reportdata);
                    }

                    else if (requestReport.Tags.Contains("no_flag"))
                    {
                        // Only times outside every window reach here, and only with "no_flag"
                        // requested.
                        var reportdata = new ReportDataDTO();
                        reportdata.ID = meterData.Id;
                        reportdata.Datetime = $"{meterData.Year}-{meterData.Month}-{meterData.Day} {meterData.Houre.ToString("00")}:{meterData.Minute.ToString("00")}:00";
                        reportdata.Unit = SystemConfig.Unit;
                        reportdata.Flag = "NoFlag";
                        reportdata.Note = meterData.Note;
                        if (double.TryParse(meterData.Value, out double num))
                        {
                            reportdata.Value = UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num);
                            Converterd.Add(UnitConverter.Converter(SystemConfig.Unit, meterData.Unit, num));
                            if (reportdata.Value > user.OverRangeMaxLimit)
                            {
                                reportdata.Status = "TooHigh";
                                upperLimited++;
                            }
                            else if (reportdata.Value < user.OverRangeMinLimit)
                            {
                                reportdata.Status = "TooLow";
                                belowLimited++;
                            }
                            else
                            {
                                reportdata.Status = "Normal";
                                normalLimited++;
                            }
                        }
                        reportdata.Settings = $"{user.OverRangeMinLimit}~{user.OverRangeMaxLimit}";
                        report.NoFlagData.Add(reportdata);
                    }
                }
            }

            // total counts every kept entry across the eight lists, including entries whose value
            // did not parse, so it can be larger than Converterd.Count.
            int total = report.BreakfastBeforceData.Count()
            + report.BreakfastAfterData.Count()
            + report.LunchBeforceData.Count()
            + report.LunchAfterData.Count()
            + report.DinnerBeforceData.Count()
            + report.DinnerAfterData.Count()
            + report.SleepBeforceData.Count()
            + report.NoFlagData.Count();
            // When nothing was kept, every figure is set to zero, and the divisions by total and
            // totalDays below never run.
            if (total > 0)
            {
                // Each share is its counter divided by total, times 100, rounded to two places: 2
                // of 8 gives 25, and 1 of 3 gives 33.33.
                report.Distribution = new ReportDistribution
                {
                    Hight = Math.Round((double)upperLimited / total * 100, 2),
                    Low = Math.Round((double)belowLimited / total * 100, 2),
                    Normal = Math.Round((double)normalLimited / total * 100, 2),
                };

                // The mean is taken over the converted values only, so it is in the system unit.
                double average = Converterd.Average();
                // The variable named variance holds the sum of squared differences from the mean,
                // not yet divided by anything.
                double variance = Converterd.Sum(x => (x - average) * (x - average));
                // Dividing by the count gives the population standard deviation. Values 5 and 7
                // have mean 6, their squared differences sum to 2, 2 divided by 2 is 1, and the
                // square root is 1.
                double Deviation = Math.Sqrt(variance / Converterd.Count);
                double SampleStandardDeviation = Converterd.Count > 1 ? Math.Sqrt(variance / (Converterd.Count - 1)) : 0;
                // A1C is estimated from the mean by a linear formula. Only the exact unit string
                // "mg/dL" takes the first formula, and any other unit takes the second.
                double A1c = 0;
                if (SystemConfig.Unit == "mg/dL")
                {
                    // This inverts the relation mean = 28.7 × A1C − 46.7. A mean of 154 gives
                    // 200.7 / 28.7 ≈ 6.99.
                    A1c = (average + 46.7) / 28.7;
                }
                else
                {
                    // This is the formula for any unit other than "mg/dL". A mean of 8.6 gives
                    // 11.194 / 1.5944 ≈ 7.02.
                    A1c = (average + 2.594) / 1.5944;
                }
                int CountOfDay = (int)Math.Floor((double)total / totalDays);

                // Readings per day is total over totalDays, rounded down: 10 readings on 3 days
                // gives 3. totalDays is at least 1 here, because each kept reading comes from a
                // day it counted. The average is rounded to a whole number for mg/dL and to one
                // place otherwise, the deviation to one place and A1C to two.
                report.Statistics = new ReportStatistics
                {
                    DetectionsCount = total,
                    DetectionsCountOfDay = (int)Math.Floor((double)total / totalDays),
                    Average = SystemConfig.Unit == "mg/dL" ? Math.Round(average, 0) : Math.Round(average, 1),
                    StandardDeviation = Math.Round(Deviation, 1),
                    A1C = Math.Round(A1c, 2)
                };
            }
            else
            {
                // Zeroed shares and statistics give the client the same report shape as the
                // non-empty case.
                report.Distribution = new ReportDistribution
                {
                    Hight = 0,
                    Low = 0,
                    Normal = 0,
                };
                report.Statistics = new ReportStatistics
                {
                    DetectionsCount = 0,
                    DetectionsCountOfDay = 0,
                    Average = 0,
                    StandardDeviation = 0,
                    A1C = 0,
                };
            }
            // Chart bounds are the OverRange limits, already converted to the system unit like the
            // per-reading limits above.
            report.ChartLimits = new ReportChartLimits
            {
                Hight = UnitConverter.Converter(SystemConfig.Unit, user.ConfigUnit, user.OverRangeMaxLimit),
                Low = UnitConverter.Converter(SystemConfig.Unit, user.ConfigUnit, user.OverRangeMinLimit)
            };
            // The report-level unit labels every number in the response, since all of them are in
            // the system unit.
            report.Unit = SystemConfig.Unit;
            // The whole report goes back with status 200 in the response body.
            return Ok(report);
        }



        /// <summary>
        /// POST ReportData/addLog stores one new reading for the caller, built from the request's
        /// Datetime, Value, Unit and Notes.
        /// </summary>
        [HttpPost("addLog")]
        [Microsoft.AspNetCore.Authorization.Authorize]
        public IActionResult AddLogs(RequestAddLog request)
        {
            string username = User.Identity?.Name;
            var user = ConfigDBConnection.Query<User>("SELECT * FROM \"user\" WHERE username = ?", username).FirstOrDefault();
            var SystemConfig = ConfigDBConnection.Query<SystemConfig>("SELECT * FROM \"system_config\"").FirstOrDefault();
            // All of this user's readings are loaded so the time clash check below can run in
            // memory, which means its cost grows with the user's history.
            var result = ConfigDBConnection.Query<MeterData>("SELECT * FROM meter_data WHERE \"user\" = ?", user.Id);
            MeterData meterData = new MeterData();
            // DateTime.Parse uses the server's culture and throws on text it cannot read. Seconds
            // and smaller parts are dropped, because only year through minute are stored.
            var newTime = DateTime.Parse(request.Datetime);
            // Only one reading is allowed per user per minute. A second reading at the same minute
            // is refused with 409 "error" and nothing is inserted.
            if (result.Any(r => r.Year == newTime.Year && r.Month == newTime.Month && r.Day == newTime.Day && r.Houre == newTime.Hour && r.Minute == newTime.Minute))
            {
                return Conflict("error");
            }
            // The time is kept as separate integer columns, the same ones the report's date key
            // and time point are built from.
            meterData.Year = newTime.Year;
            meterData.Month = newTime.Month;
            meterData.Day = newTime.Day;
            meterData.Houre = newTime.Hour;
            meterData.Minute = newTime.Minute;
            // The value is stored as text, and the report reads it back with double.TryParse. The
            // unit is stored as sent, and conversion waits until a report is built.
            meterData.Value = request.Value.ToString();
            meterData.Unit = request.Unit;
            // Tying the row to the caller's id is what lets the report, update and delete queries
            // find it.
            meterData.User = user.Id;
            meterData.Note = request.Notes;
            ConfigDBConnection.Insert(meterData);
            // A plain "success" body with status 200 signals that the row was inserted.
            return Ok("success");
        }

        /// <summary>
        /// PUT ReportData/updateLog rewrites one existing reading of the caller, found by
        /// request.ID.
        /// </summary>
        [HttpPut("updateLog")]
        [Microsoft.AspNetCore.Authorization.Authorize]
        public IActionResult UpdateLogs(RequestUpdateLog request)
        {
            string username = User.Identity?.Name;
            var user = ConfigDBConnection.Query<User>("SELECT * FROM \"user\" WHERE username = ?", username).FirstOrDefault();
            var SystemConfig = ConfigDBConnection.Query<SystemConfig>("SELECT * FROM \"system_config\"").FirstOrDefault();
            // Matching both the user id and the record id means an id that belongs to another user
            // finds nothing and gets 404, the same answer as an id that does not exist.
            var meterData = ConfigDBConnection.Query<MeterData>("SELECT * FROM meter_data WHERE \"user\" = ? AND \"id\" = ?", user.Id, request.ID).FirstOrDefault();
            if (meterData == null)
            {
                return NotFound("error");
            }
            // Time, value, unit and note are all replaced from the request. User and Id are left
            // as they are, so the row keeps its owner.
            var newTime = DateTime.Parse(request.Datetime);
            meterData.Year = newTime.Year;
            meterData.Month = newTime.Month;
            meterData.Day = newTime.Day;
            meterData.Houre = newTime.Hour;
            meterData.Minute = newTime.Minute;
            meterData.Value = request.Value.ToString();
            meterData.Unit = request.Unit;
            meterData.Note = request.Note;
            // The changed object is written back and the response is "success".
            ConfigDBConnection.Update(meterData);
            return Ok("success");
        }

        /// <summary>
        /// DELETE ReportData/deleteLog takes the row id from the query string, so a call like
        /// deleteLog?id=5 targets row 5. The id may be absent.
        /// </summary>
        [HttpDelete("deleteLog")]
        [Microsoft.AspNetCore.Authorization.Authorize]
        public IActionResult DeleteLogs([FromQuery] int? id)
        {
            string username = User.Identity?.Name;
            var user = ConfigDBConnection.Query<User>("SELECT * FROM \"user\" WHERE username = ?", username).FirstOrDefault();
            // user?.Id keeps a missing user row from throwing here. A null user id or a null
            // record id compares as NULL in SQL, which matches no row.
            var meterData = ConfigDBConnection.Query<MeterData>("SELECT * FROM meter_data WHERE \"user\" = ? AND \"id\" = ?", user?.Id, id).FirstOrDefault();
            // Only a row owned by the caller can be found above, so only such a row is deleted.
            if (meterData != null)
            {
                ConfigDBConnection.Delete(meterData);
            }
            // The response is "success" whether or not a row was removed, so the caller cannot
            // tell an unknown id from a real deletion.
            return Ok("success");
        }
    }
}
