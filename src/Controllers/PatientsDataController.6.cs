/*
 * Builds the data rows of a PDF blood-glucose report with QuestPDF. Each meter reading is matched
 * to one of the patient's configured meal or night time slots and kept only if the export request
 * asked for that slot's tag. Each kept reading becomes a row of cells: id, date and time,
 * converted value, display unit, slot label, and a coloured high/low/normal verdict judged against
 * that slot's limits. Readings that are filtered out add no cells at all.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using TalvoDor.SmartGlyc.BasicUtlis;
using TalvoDor.SmartGlyc.Models.Database;
using TalvoDor.SmartGlyc.Models.FontEnd;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System;
using System.Collections.Generic;
using TalvoDor.SmartGlyc.Language;
using TalvoDor.SmartGlyc.Models;
using System.Linq;

namespace TalvoDor.SmartGlyc.Controllers
{
    public partial class PatientsDataController : ControllerBase
    {
        /// <summary>
        /// 產生血糖記錄報表的資料列
        /// </summary>
        private void ComposeMeterDataTable(TableDescriptor table, IEnumerable<PatientsMeterData> data, Patients _User, RequestExportReport _Request, SystemConfig _SysConfig)
        {
            // The columns and header are set before any Cell() call. QuestPDF fills cells left to
            // right into the defined columns, so every kept reading must add the same number of
            // cells (six here) or later rows shift out of line.
            table.ColumnsDefinition(DefineMeterDataColumns);
            table.Header(ComposeMeterDataHeader);

            // Each call appends the next cell in sequence, so calling it is what moves the row
            // position forward.
            IContainer BorderedCell() => table.Cell().Border(1).BorderColor(Colors.Grey.Lighten1);
            // Turns an "HH:mm" setting into an integer so that times compare numerically; for
            // example, "07:30" becomes 730. int.Parse throws on a malformed or null setting.
            int ToTime(string time) => int.Parse(time.Replace(":", ""));

            foreach (PatientsMeterData d in data)
            {
                // Builds the same HHmm integer from the reading; for example, hour 7 and minute 5
                // give "0705", which becomes 705. The slot bounds below are inclusive at both
                // ends.
                int time = int.Parse(d.Houre.ToString("00") + d.Minute.ToString("00"));

                string label;
                double maxLimit;
                double minLimit;
                // Slots are tried in this order and the first match wins, so overlapping slot
                // times favour the earlier slot. A reading inside a slot whose tag was not
                // requested is left out; the night slot may run across midnight.
                if (time >= ToTime(_User.BreakfastBeforeStartTime) && time <= ToTime(_User.BreakfastBeforeEndTime))
                {
                    if (!_Request.Tags.Contains("breakfast_beforce"))
                        continue;
                    label = lang.BreakfastBeforce;
                    maxLimit = _User.BreakfastBeforeMaxLimit;
                    minLimit = _User.BreakfastBeforeMinLimit;
                }
                else if (time >= ToTime(_User.BreakfastAfterStartTime) && time <= ToTime(_User.BreakfastAfterEndTime))
                {
                    if (!_Request.Tags.Contains("breakfast_after"))
                        continue;
                    label = lang.BreakfastAfter;
                    maxLimit = _User.BreakfastAfterMaxLimit;
                    minLimit = _User.BreakfastAfterMinLimit;
                }
                else if (time >= ToTime(_User.LunchBeforeStartTime) && time <= ToTime(_User.LunchBeforeEndTime))
                {
                    if (!_Request.Tags.Contains("lunch_beforce"))
                        continue;
                    label = lang.LunchBeforce;
                    maxLimit = _User.LunchBeforeMaxLimit;
                    minLimit = _User.LunchBeforeMinLimit;
                }
                else if (time >= ToTime(_User.LunchAfterStartTime) && time <= ToTime(_User.LunchAfterEndTime))
                {
                    if (!_Request.Tags.Contains("lunch_after"))
                        continue;
                    label = lang.LunchAfter;
                    maxLimit = _User.LunchAfterMaxLimit;
                    minLimit = _User.LunchAfterMinLimit;
                }
                else if (time >= ToTime(_User.DinnerBeforeStartTime) && time <= ToTime(_User.DinnerBeforeEndTime))
                {
                    if (!_Request.Tags.Contains("dinner_beforce"))
                        continue;
                    label = lang.DinnerBeforce;
                    maxLimit = _User.DinnerBeforeMaxLimit;
                    minLimit = _User.DinnerBeforeMinLimit;
                }
                else if (time >= ToTime(_User.DinnerAfterStartTime) && time <= ToTime(_User.DinnerAfterEndTime))
                {
                    if (!_Request.Tags.Contains("dinner_after"))
                        continue;
                    label = lang.DinnerAfter;
                    maxLimit = _User.DinnerAfterMaxLimit;
                    minLimit = _User.DinnerAfterMinLimit;
                }
                else if (TimeSlot.Contains(time, _User.NightStartTime, _User.NightEndTime))
                {
                    if (!_Request.Tags.Contains("sleep"))
                        continue;
                    label = lang.SleepBeforce;
                    maxLimit = _User.NightMaxLimit;
                    minLimit = _User.NightMinLimit;
                }
                else if (_Request.Tags.Contains("no_flag"))
                {
                    label = lang.NoFlag;
                    maxLimit = _User.OverRangeMaxLimit;
                    minLimit = _User.OverRangeMinLimit;
                }
                else
                {
                    continue;
                }

                BorderedCell().Padding(5).Text(d.Id.ToString()).FontSize(6);

                string dateTime;
                // Any DateFormat other than "US" prints the day first. For example, month 3 and
                // day 5 print as 03/05 in US order and as 05/03 otherwise. The year is printed
                // without padding.
                if (_SysConfig.DateFormat == "US")
                {
                    dateTime = $"{d.Month:00}/{d.Day:00}/{d.Year} {d.Houre:00}:{d.Minute:00}";
                }
                else
                {
                    dateTime = $"{d.Day:00}/{d.Month:00}/{d.Year} {d.Houre:00}:{d.Minute:00}";
                }
                BorderedCell().Padding(5).Text(dateTime).FontSize(6);

                // The stored value is text parsed with double.Parse, which throws on bad input and
                // follows the current culture. It is converted from the reading's own unit to the
                // system's display unit, then turned back into a string for the cell.
                string value = UnitConverter.Converter(_SysConfig.Unit, d.Unit, double.Parse(d.Value)).ToString();
                BorderedCell().Padding(5).Text(value).FontSize(6);
                BorderedCell().Padding(5).Text(_SysConfig.Unit).FontSize(6);
                BorderedCell().Padding(5).Text(label).FontSize(6);

                // Re-parsing the displayed string means the verdict uses the same converted number
                // the reader sees. The comparisons are strict, so a value exactly equal to a limit
                // counts as normal.
                if (double.TryParse(value, out double result))
                {
                    if (result > maxLimit)
                    {
                        BorderedCell().Background(Colors.Red.Lighten4).Padding(5).Text(lang.HighBloodSugar).FontSize(6);
                    }
                    else if (result < minLimit)
                    {
                        BorderedCell().Background(Colors.Blue.Lighten4).Padding(5).Text(lang.LowBloodSugar).FontSize(6);
                    }
                    else
                    {
                        BorderedCell().Background(Colors.Green.Lighten4).Padding(5).Text(lang.NormalBloodSugar).FontSize(6);
                    }
                }
                else
                {
                    // When the value can't be parsed, an empty cell still fills the verdict
                    // column, which keeps the row at six cells.
                    BorderedCell().Background(Colors.Green.Lighten4).Padding(5).Text("").FontSize(6);
                }
            }
        }
    }
}
