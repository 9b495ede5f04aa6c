/*
 * Fills a QuestPDF table with one row per meter reading, under a six-column grey header, for a PDF
 * report. Readings come from the meter_data table through ConfigDBConnection. The query keeps the
 * user in _User and either the last QueryDays days or an explicit start and end date from
 * _Request. Dates are matched on a year, month and day number. Each reading's time of day is
 * sorted into the first matching meal window, then the night window, then a fallback. The reading
 * is kept only if the request's tags name that window, and is flagged high, low or normal against
 * the user's limits for it. _Request, _User, _SysConfig, ConfigDBConnection and lang must already
 * be set when GenerateTable runs. Each kept reading adds exactly six cells in column order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using TalvoDor.SmartGlyc.BasicUtlis;
using TalvoDor.SmartGlyc.Database.SQLiteUtlis;
using TalvoDor.SmartGlyc.Models;
using TalvoDor.SmartGlyc.Models.Database;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace TalvoDor.SmartGlyc.Controllers
{
    public partial class DiabetesReportController : ControllerBase
    {
        /// <summary>
        /// Adds columns, a header and the data rows to the given table descriptor. It returns
        /// nothing. A failed parse or query throws out of the method, so the table is left half
        /// built.
        /// </summary>
        private void GenerateTable(TableDescriptor table)
        {
            // Relative widths add up to 1+1+2+1+1+1 = 7, so the Value column gets 2/7 of the width
            // and each other column gets 1/7.
            table.ColumnsDefinition(columns =>
            {
                columns.RelativeColumn();
                columns.RelativeColumn();
                columns.RelativeColumn(2);
                columns.RelativeColumn(1);
                columns.RelativeColumn(1);
                columns.RelativeColumn(1);
            });

            // The header uses the same six columns. Each header cell gets 3 points of padding on a
            // light grey background.
            table.Header(
                 header =>
                 {
                     static IContainer HeaderCellStyle(IContainer container)
                     {
                         return container.Padding(3).Background(Colors.Grey.Lighten1);
                     };

                     header.Cell().Element(HeaderCellStyle).Text("Id").FontSize(9).Bold();
                     header.Cell().Element(HeaderCellStyle).Text("Time").FontSize(9).Bold();
                     header.Cell().Element(HeaderCellStyle).Text("Value").FontSize(9).Bold();
                     header.Cell().Element(HeaderCellStyle).Text("Unit").FontSize(9).Bold();
                     header.Cell().Element(HeaderCellStyle).Text("Flag").FontSize(9).Bold();
                     // The fifth column, headed "Flag", receives the period label of each row.
                     // This sixth column has no header text and receives the coloured high, low or
                     // normal cell.
                     header.Cell().Element(HeaderCellStyle).Text("").FontSize(9).Bold();
                 });


            // If the query below returns no rows, the loop adds nothing and the table shows only
            // its header.
            List<MeterData> data = new List<MeterData>();

            // Only the exact mode "past" counts back from today. Any other value, null included,
            // falls through to the explicit start and end dates.
            if (_Request.QueryMode == "past")
            {
                // Both ends are taken from the local clock. Only their year, month and day are
                // used below, so the time of day is dropped.
                DateTime CurrentDate = DateTime.Now;
                // QueryDays of 7 gives a window of eight calendar days, today and the seven days
                // before it, because both ends are inclusive. QueryDays of 0 gives today only.
                DateTime LastDate = DateTime.Now.AddDays(-_Request.QueryDays);


                // Year times 10000 plus month times 100 plus day packs a date into one integer.
                // Month and day each fit in two digits, so integer order matches calendar order,
                // and the separate year, month and day columns can be range-checked at once.
                int StartDate = (LastDate.Year * 10000) + (LastDate.Month * 100) + LastDate.Day;
                int EndDate = (CurrentDate.Year * 10000) + (CurrentDate.Month * 100) + CurrentDate.Day;

                // The three question marks are bound in order: start, end, user id. BETWEEN
                // includes both ends. The double quotes make user a quoted column name.
                data = ConfigDBConnection.Query<MeterData>($"SELECT * FROM meter_data WHERE (year * 10000 + month * 100 + day) BETWEEN ? AND ? AND \"user\" = ?", StartDate, EndDate, _User.Id);
            }
            else
            {
                // DateTime.Parse reads the request strings with the current culture. Null or
                // unreadable text throws, and nothing here catches it. A start later than the end
                // makes BETWEEN match nothing, so the table stays empty.
                DateTime StartDate_ = DateTime.Parse(_Request.StartDate);
                DateTime EndDate_ = DateTime.Parse(_Request.EndDate);

                int StartDate = (StartDate_.Year * 10000) + (StartDate_.Month * 100) + StartDate_.Day;
                int EndDate = (EndDate_.Year * 10000) + (EndDate_.Month * 100) + EndDate_.Day;

                // Same query as the "past" branch, with the same packed-date bounds and the same
                // user filter.
                data = ConfigDBConnection.Query<MeterData>($"SELECT * FROM meter_data WHERE (year * 10000 + month * 100 + day) BETWEEN ? AND ? AND \"user\" = ?", StartDate, EndDate, _User.Id);
            }

            // Rows are added in the order the query returns them. The query has no ORDER BY.
            foreach (MeterData row in data)
            {
                // Hour and minute are joined as two-digit strings and read back as an integer in
                // HHMM form. Hour 7, minute 5 gives "0705", which becomes 705. Midnight becomes 0.
                int Hour = int.Parse(row.Houre.ToString("00") + row.Minute.ToString("00"));

                // The configured "HH:mm" strings are turned into the same HHMM form by removing
                // the colon, so "07:30" becomes 730. Both ends are inclusive. A row in this period
                // is left out unless its tag was requested.
                if (Hour >= int.Parse(_User.BreakfastBeforeStartTime.Replace(":", "")) && Hour <= int.Parse(_User.BreakfastBeforeEndTime.Replace(":", "")))
                {
                    // Because of continue, a reading inside this window never reaches the later
                    // windows or the fallback. If two windows overlap, the earlier test claims the
                    // reading, and an unrequested tag drops it instead of passing it on. The meal
                    // windows use plain inclusive comparison, so a window whose start is later
                    // than its end matches no reading.
                    if (!_Request.Tags.Contains("breakfast_beforce"))
                        continue;
                    // QuestPDF places cells left to right and wraps every six cells. Each kept
                    // reading must add exactly six cells, or every later row shifts by a column.
                    table.Cell().Element(CellStyle).Text(row.Id.ToString()).FontSize(6);

                    string DateTimeString = string.Empty;

                    // "US" puts the month first, so month 3, day 9, 07:05 reads 03/09/year 07:05.
                    // Any other setting puts the day first: 09/03/year 07:05. The year is printed
                    // without padding.
                    if (_SysConfig.DateFormat == "US")
                    {
                        DateTimeString = $"{row.Month.ToString("00")}/{row.Day.ToString("00")}/{row.Year} {row.Houre.ToString("00")}:{row.Minute.ToString("00")}";
                    }
                    else
                    {
                        DateTimeString = $"{row.Day.ToString("00")}/{row.Month.ToString("00")}/{row.Year} {row.Houre.ToString("00")}:{row.Minute.ToString("00")}";
                    }
                    table.Cell().Element(CellStyle).Text(DateTimeString).FontSize(6);

                    // The stored Value text is read with double.Parse and passed to
                    // UnitConverter.Converter with the report unit and the row's own unit. Text
                    // that is not a number throws and stops the whole table.
                    table.Cell().Element(CellStyle).Text(UnitConverter.Converter(_SysConfig.Unit, row.Unit, double.Parse(row.Value)).ToString()).FontSize(6);
                    // The Unit column always shows the report unit from _SysConfig, not the unit
                    // the reading was stored in.
                    table.Cell().Element(CellStyle).Text(_SysConfig.Unit).FontSize(6);
                    // The period label goes into the column headed "Flag".
                    table.Cell().Element(CellStyle).Text(lang.BreakfastBeforce).FontSize(6);

                    // The converted value is turned to text and parsed back before it is compared.
                    // The limits, converted to the report unit when the user was read, are compared
                    // against this converted value.
                    if (double.TryParse(UnitConverter.Converter(_SysConfig.Unit, row.Unit, double.Parse(row.Value)).ToString(),  out double Value_))
                    {
                        // The comparisons are strict, so a value equal to a limit counts as
                        // normal. With a max of 140, a value of 140 is green and 141 is red. Above
                        // max is checked first, so if the min is set above the max, a value above
                        // both is still red.
                        if (Value_ > _User.BreakfastBeforeMaxLimit)
                        {
                            table.Cell().Element((container) => CellStyle(container, Colors.Red.Lighten4)).Text(lang.HighBloodSugar).FontSize(6);
                        }
                        else if (Value_ < _User.BreakfastBeforeMinLimit)
                        {
                            table.Cell().Element((container) => CellStyle(container, Colors.Blue.Lighten4)).Text(lang.LowBloodSugar).FontSize(6);
                        }
                        else
                        {
                            table.Cell().Element((container) => CellStyle(container, Colors.Green.Lighten4)).Text(lang.NormalBloodSugar).FontSize(6);
                        }
                    }
                    else
                    {
                        // If the converted text does not parse back, an empty green cell still
                        // fills the sixth column, keeping the row at six cells.
                        table.Cell().Element((container) => CellStyle(container, Colors.Green.Lighten4)).Text("").FontSize(6);
                    }

                    // This continue stops the later window tests from adding a second row for the
                    // same reading.
                    continue;
                }
                // Reached only when the reading lies outside the breakfast-before window. This
                // window uses the inclusive HHMM test and the "breakfast_after" tag.
                if (Hour >= int.Parse(_User.BreakfastAfterStartTime.Replace(":", "")) && Hour <= int.Parse(_User.BreakfastAfterEndTime.Replace(":", "")))
                {
                    if (!_Request.Tags.Contains("breakfast_after"))
                        continue;
                    // From here on the row follows the same six-cell layout as the
                    // breakfast-before block.
                    table.Cell().Element(CellStyle).Text(row.Id.ToString()).FontSize(6);

                    string DateTimeString = string.Empty;

                    if (_SysConfig.DateFormat == "US")
                    {
                        DateTimeString = $"{row.Month.ToString("00")}/{row.Day.ToString("00")}/{row.Year} {row.Houre.ToString("00")}:{row.Minute.ToString("00")}";
                    }
                    else
                    {
                        DateTimeString = $"{row.Day.ToString("00")}/{row.Month.ToString("00")}/{row.Year} {row.Houre.ToString("00")}:{row.Minute.ToString("00")}";
                    }

                    table.Cell().Element(CellStyle).Text(DateTimeString).FontSize(6);
                    table.Cell().Element(CellStyle).Text(UnitConverter.Converter(_SysConfig.Unit, row.Unit, double.Parse(row.Value)).ToString()).FontSize(6);
                    table.Cell().Element(CellStyle).Text(_SysConfig.Unit).FontSize(6);
                    table.Cell().Element(CellStyle).Text(lang.BreakfastAfter).FontSize(6);

                    if (double.TryParse(UnitConverter.Converter(_SysConfig.Unit, row.Unit, double.Parse(row.Value)).ToString(), out double Value_))
                    {
                        // Flags against the breakfast-after limits, with the same strict
                        // comparisons, so values on a limit are normal.
                        if (Value_ > _User.BreakfastAfterMaxLimit)
                        {
                            table.Cell().Element((container) => CellStyle(container, Colors.Red.Lighten4)).Text(lang.HighBloodSugar).FontSize(6);
                        }
                        else if (Value_ < _User.BreakfastAfterMinLimit)
                        {
                            table.Cell().Element((container) => CellStyle(container, Colors.Blue.Lighten4)).Text(lang.LowBloodSugar).FontSize(6);
                        }
                        else
                        {
                            table.Cell().Element((container) => CellStyle(container, Colors.Green.Lighten4)).Text(lang.NormalBloodSugar).FontSize(6);
                        }
                    }
                    else
                    {
                        // An empty sixth cell keeps the row at six cells when the converted value
                        // does not parse back.
                        table.Cell().Element((container) => CellStyle(container, Colors.Green.Lighten4)).Text("").FontSize(6);
                    }

                    continue;
                }
                // Reached only when neither breakfast window matched. This block checks the
                // lunch-before window and needs the "lunch_beforce" tag.
                if (Hour >= int.Parse(_User.LunchBeforeStartTime.Replace(":", "")) && Hour <= int.Parse(_User.LunchBeforeEndTime.Replace(":", "")))
                {
                    if (!_Request.Tags.Contains("lunch_beforce"))
                        continue;
                    table.Cell().Element(CellStyle).Text(row.Id.ToString()).FontSize(6);

                    string DateTimeString = string.Empty;

                    if (_SysConfig.DateFormat == "US")
                    {
                        DateTimeString = $"{row.Month.ToString("00")}/{row.Day.ToString("00")}/{row.Year} {row.Houre.ToString("00")}:{row.Minute.ToString("00")}";
                    }
                    else
                    {
                        DateTimeString = $"{row.Day.ToString("00")}/{row.Month.ToString("00")}/{row.Year} {row.Houre.ToString("00")}:{row.Minute.ToString("00")}";
                    }

                    table.Cell().Element(CellStyle).Text(DateTimeString).FontSize(6);
                    table.Cell().Element(CellStyle).Text(UnitConverter.Converter(_SysConfig.Unit, row.Unit, double.Parse(row.Value)).ToString()).FontSize(6);
                    table.Cell().Element(CellStyle).Text(_SysConfig.Unit).FontSize(6);
                    table.Cell().Element(CellStyle).Text(lang.LunchBeforce).FontSize(6);

                    if (double.TryParse(UnitConverter.Converter(_SysConfig.Unit, row.Unit, double.Parse(row.Value)).ToString(), out double Value_))
                    {
                        // Flags against the lunch-before limits. Above max is red, below min is
                        // blue, anything else is green.
                        if (Value_ > _User.LunchBeforeMaxLimit)
                        {
                            table.Cell().Element((container) => CellStyle(container, Colors.Red.Lighten4)).Text(lang.HighBloodSugar).FontSize(6);
                        }
                        else if (Value_ < _User.LunchBeforeMinLimit)
                        {
                            table.Cell().Element((container) => CellStyle(container, Colors.Blue.Lighten4)).Text(lang.LowBloodSugar).FontSize(6);
                        }
                        else
                        {
                            table.Cell().Element((container) => CellStyle(container, Colors.Green.Lighten4)).Text(lang.NormalBloodSugar).FontSize(6);
                        }
                    }
                    else
                    {
                        table.Cell().Element((container) => CellStyle(container, Colors.Green.Lighten4)).Text("").FontSize(6);
                    }

                    continue;
                }
                // Reached only when no breakfast or lunch-before window matched. This block checks
                // the lunch-after window and needs the "lunch_after" tag.
                if (Hour >= int.Parse(_User.LunchAfterStartTime.Replace(":", "")) && Hour <= int.Parse(_User.LunchAfterEndTime.Replace(":", "")))
                {
                    if (!_Request.Tags.Contains("lunch_after"))
                        continue;
                    table.Cell().Element(CellStyle).Text(row.Id.ToString()).FontSize(6);

                    string DateTimeString = string.Empty;

                    if (_SysConfig.DateFormat == "US")
                    {
                        DateTimeString = $"{row.Month.ToString("00")}/{row.Day.ToString("00")}/{row.Year} {row.Houre.ToString("00")}:{row.Minute.ToString("00")}";
                    }
                    else
                    {
                        DateTimeString = $"{row.Day.ToString("00")}/{row.Month.ToString("00")}/{row.Year} {row.Houre.ToString("00")}:{row.Minute.ToString("00")}";
                    }

                    table.Cell().Element(CellStyle).Text(DateTimeString).FontSize(6);
                    table.Cell().Element(CellStyle).Text(UnitConverter.Converter(_SysConfig.Unit, row.Unit, double.Parse(row.Value)).ToString()).FontSize(6);
                    table.Cell().Element(CellStyle).Text(_SysConfig.Unit).FontSize(6);
                    table.Cell().Element(CellStyle).Text(lang.LunchAfter).FontSize(6);

                    if (double.TryParse(UnitConverter.Converter(_SysConfig.Unit, row.Unit, double.Parse(row.Value)).ToString(), out double Value_))
                    {
                        // Flags against the lunch-after limits, with the same strict comparisons.
                        if (Value_ > _User.LunchAfterMaxLimit)
                        {
                            table.Cell().Element((container) => CellStyle(container, Colors.Red.Lighten4)).Text(lang.HighBloodSugar).FontSize(6);
                        }
                        else if (Value_ < _User.LunchAfterMinLimit)
                        {
                            table.Cell().Element((container) => CellStyle(container, Colors.Blue.Lighten4)).Text(lang.LowBloodSugar).FontSize(6);
                        }
                        else
                        {
                            table.Cell().Element((container) => CellStyle(container, Colors.Green.Lighten4)).Text(lang.NormalBloodSugar).FontSize(6);
                        }
                    }
                    else
                    {
                        table.Cell().Element((container) => CellStyle(container, Colors.Green.Lighten4)).Text("").FontSize(6);
                    }

                    continue;
                }
                // Reached only when no earlier meal window matched. This block checks the
                // dinner-before window and needs the "dinner_beforce" tag.
                if (Hour >= int.Parse(_User.DinnerBeforeStartTime.Replace(":", "")) && Hour <= int.Parse(_User.DinnerBeforeEndTime.Replace(":", "")))
                {
                    if (!_Request.Tags.Contains("dinner_beforce"))
                        continue;
                    table.Cell().Element(CellStyle).Text(row.Id.ToString()).FontSize(6);

                    string DateTimeString = string.Empty;

                    if (_SysConfig.DateFormat == "US")
                    {
                        DateTimeString = $"{row.Month.ToString("00")}/{row.Day.ToString("00")}/{row.Year} {row.Houre.ToString("00")}:{row.Minute.ToString("00")}";
                    }
                    else
                    {
                        DateTimeString = $"{row.Day.ToString("00")}/{row.Month.ToString("00")}/{row.Year} {row.Houre.ToString("00")}:{row.Minute.ToString("00")}";
                    }

                    table.Cell().Element(CellStyle).Text(DateTimeString).FontSize(6);
                    table.Cell().Element(CellStyle).Text(UnitConverter.Converter(_SysConfig.Unit, row.Unit, double.Parse(row.Value)).ToString()).FontSize(6);
                    table.Cell().Element(CellStyle).Text(_SysConfig.Unit).FontSize(6);
                    table.Cell().Element(CellStyle).Text(lang.DinnerBeforce).FontSize(6);

                    if (double.TryParse(UnitConverter.Converter(_SysConfig.Unit, row.Unit, double.Parse(row.Value)).ToString(), out double Value_))
                    {
                        // Flags against the dinner-before limits, with the same strict
                        // comparisons.
                        if (Value_ > _User.DinnerBeforeMaxLimit)
                        {
                            table.Cell().Element((container) => CellStyle(container, Colors.Red.Lighten4)).Text(lang.HighBloodSugar).FontSize(6);
                        }
                        else if (Value_ < _User.DinnerBeforeMinLimit)
                        {
                            table.Cell().Element((container) => CellStyle(container, Colors.Blue.Lighten4)).Text(lang.LowBloodSugar).FontSize(6);
                        }
                        else
                        {
                            table.Cell().Element((container) => CellStyle(container, Colors.Green.Lighten4)).Text(lang.NormalBloodSugar).FontSize(6);
                        }
                    }
                    else
                    {
                        table.Cell().Element((container) => CellStyle(container, Colors.Green.Lighten4)).Text("").FontSize(6);
                    }

                    continue;
                }
                // This is the last meal window tested. It needs the "dinner_after" tag, and any
                // reading that reaches it lies in no earlier window.
                if (Hour >= int.Parse(_User.DinnerAfterStartTime.Replace(":", "")) && Hour <= int.Parse(_User.DinnerAfterEndTime.Replace(":", "")))
                {
                    if (!_Request.Tags.Contains("dinner_after"))
                        continue;
                    table.Cell().Element(CellStyle).Text(row.Id.ToString()).FontSize(6);

                    string DateTimeString = string.Empty;

                    if (_SysConfig.DateFormat == "US")
                    {
                        DateTimeString = $"{row.Month.ToString("00")}/{row.Day.ToString("00")}/{row.Year} {row.Houre.ToString("00")}:{row.Minute.ToString("00")}";
                    }
                    else
                    {
                        DateTimeString = $"{row.Day.ToString("00")}/{row.Month.ToString("00")}/{row.Year} {row.Houre.ToString("00")}:{row.Minute.ToString("00")}";
                    }

                    table.Cell().Element(CellStyle).Text(DateTimeString).FontSize(6);
                    table.Cell().Element(CellStyle).Text(UnitConverter.Converter(_SysConfig.Unit, row.Unit, double.Parse(row.Value)).ToString()).FontSize(6);
                    table.Cell().Element(CellStyle).Text(_SysConfig.Unit).FontSize(6);
                    table.Cell().Element(CellStyle).Text(lang.DinnerAfter).FontSize(6);

                    if (double.TryParse(UnitConverter.Converter(_SysConfig.Unit, row.Unit, double.Parse(row.Value)).ToString(), out double Value_))
                    {
                        // Flags against the dinner-after limits, with the same strict comparisons.
                        if (Value_ > _User.DinnerAfterMaxLimit)
                        {
                            table.Cell().Element((container) => CellStyle(container, Colors.Red.Lighten4)).Text(lang.HighBloodSugar).FontSize(6);
                        }
                        else if (Value_ < _User.DinnerAfterMinLimit)
                        {
                            table.Cell().Element((container) => CellStyle(container, Colors.Blue.Lighten4)).Text(lang.LowBloodSugar).FontSize(6);
                        }
                        else
                        {
                            table.Cell().Element((container) => CellStyle(container, Colors.Green.Lighten4)).Text(lang.NormalBloodSugar).FontSize(6);
                        }
                    }
                    else
                    {
                        table.Cell().Element((container) => CellStyle(container, Colors.Green.Lighten4)).Text("").FontSize(6);
                    }

                    continue;
                }
                // The sleep window may run across midnight, and uses the night limits.
                if (TimeSlot.Contains(Hour, _User.NightStartTime, _User.NightEndTime))
                {
                    // The night window is tested only after all six meal windows fail. A reading
                    // inside a meal window that also falls in the night window is therefore
                    // handled by the meal window.
                    if (!_Request.Tags.Contains("sleep"))
                        continue;
                    table.Cell().Element(CellStyle).Text(row.Id.ToString()).FontSize(6);

                    string DateTimeString = string.Empty;

                    if (_SysConfig.DateFormat == "US")
                    {
                        DateTimeString = $"{row.Month.ToString("00")}/{row.Day.ToString("00")}/{row.Year} {row.Houre.ToString("00")}:{row.Minute.ToString("00")}";
                    }
                    else
                    {
                        DateTimeString = $"{row.Day.ToString("00")}/{row.Month.ToString("00")}/{row.Year} {row.Houre.ToString("00")}:{row.Minute.ToString("00")}";
                    }

                    table.Cell().Element(CellStyle).Text(DateTimeString).FontSize(6);
                    table.Cell().Element(CellStyle).Text(UnitConverter.Converter(_SysConfig.Unit, row.Unit, double.Parse(row.Value)).ToString()).FontSize(6);
                    table.Cell().Element(CellStyle).Text(_SysConfig.Unit).FontSize(6);
                    // The label comes from lang.SleepBeforce, which goes with the "sleep" tag and
                    // the Night limits below.
                    table.Cell().Element(CellStyle).Text(lang.SleepBeforce).FontSize(6);

                    if (double.TryParse(UnitConverter.Converter(_SysConfig.Unit, row.Unit, double.Parse(row.Value)).ToString(), out double Value_))
                    {
                        // Flags against NightMaxLimit and NightMinLimit, with the same strict
                        // comparisons as the meal windows.
                        if (Value_ > _User.NightMaxLimit)
                        {
                            table.Cell().Element((container) => CellStyle(container, Colors.Red.Lighten4)).Text(lang.HighBloodSugar).FontSize(6);
                        }
                        else if (Value_ < _User.NightMinLimit)
                        {
                            table.Cell().Element((container) => CellStyle(container, Colors.Blue.Lighten4)).Text(lang.LowBloodSugar).FontSize(6);
                        }
                        else
                        {
                            table.Cell().Element((container) => CellStyle(container, Colors.Green.Lighten4)).Text(lang.NormalBloodSugar).FontSize(6);
                        }
                    }
                    else
                    {
                        table.Cell().Element((container) => CellStyle(container, Colors.Green.Lighten4)).Text("").FontSize(6);
                    }

                    continue;
                }

                // This is the fallback for readings that lie in no period. It uses the
                // over-range limits instead of a period's limits. If "no_flag" is not requested,
                // such readings are left out of the table entirely.
                if (_Request.Tags.Contains("no_flag"))
                {
                    // The fallback row uses the same six-cell layout, with lang.NoFlag as its
                    // period label.
                    table.Cell().Element(CellStyle).Text(row.Id.ToString()).FontSize(6);

                    string DateTimeString = string.Empty;

                    if (_SysConfig.DateFormat == "US")
                    {
                        DateTimeString = $"{row.Month.ToString("00")}/{row.Day.ToString("00")}/{row.Year} {row.Houre.ToString("00")}:{row.Minute.ToString("00")}";
                    }
                    else
                    {
                        DateTimeString = $"{row.Day.ToString("00")}/{row.Month.ToString("00")}/{row.Year} {row.Houre.ToString("00")}:{row.Minute.ToString("00")}";
                    }

                    table.Cell().Element(CellStyle).Text(DateTimeString).FontSize(6);
                    table.Cell().Element(CellStyle).Text(UnitConverter.Converter(_SysConfig.Unit, row.Unit, double.Parse(row.Value)).ToString()).FontSize(6);
                    table.Cell().Element(CellStyle).Text(_SysConfig.Unit).FontSize(6);
                    table.Cell().Element(CellStyle).Text(lang.NoFlag).FontSize(6);

                    if (double.TryParse(UnitConverter.Converter(_SysConfig.Unit, row.Unit, double.Parse(row.Value)).ToString(), out double Value_))
                    {
                        // Strict comparisons against the over-range limits: a value equal to
                        // OverRangeMaxLimit or OverRangeMinLimit is shown as normal.
                        if (Value_ > _User.OverRangeMaxLimit)
                        {
                            table.Cell().Element((container) => CellStyle(container, Colors.Red.Lighten4)).Text(lang.HighBloodSugar).FontSize(6);
                        }
                        else if (Value_ < _User.OverRangeMinLimit)
                        {
                            table.Cell().Element((container) => CellStyle(container, Colors.Blue.Lighten4)).Text(lang.LowBloodSugar).FontSize(6);
                        }
                        else
                        {
                            table.Cell().Element((container) => CellStyle(container, Colors.Green.Lighten4)).Text(lang.NormalBloodSugar).FontSize(6);
                        }
                    }
                    else
                    {
                        // An empty green sixth cell keeps the fallback row at six cells when the
                        // value does not parse back.
                        table.Cell().Element((container) => CellStyle(container, Colors.Green.Lighten4)).Text("").FontSize(6);
                    }

                    // This is the last statement of the loop body. Readings that reach it without
                    // the "no_flag" tag add no cells at all.
                    continue;
                }
            }
        }
    }
}
