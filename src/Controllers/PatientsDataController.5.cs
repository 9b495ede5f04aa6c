/*
 * Serves patient glucose meter endpoints. It reads meter data over a bounded time window, saves
 * bulk uploads from devices, gathers warning settings for a patient, and exports a three-page PDF
 * report. GetMeterData and ExportMeterData both take a request with start and end timestamps.
 * SaveBulkData fills in missing patient ids from the device before writing, then recomputes that
 * patient's average. ExportMeterData loads the readings and passes them to CreatePdfMD, which lays
 * out a results table, chart images and metrics images with QuestPDF. Except in GetWarning,
 * failures come back in the response's Result and Message.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using TalvoDor.SmartGlyc.Language;
using TalvoDor.SmartGlyc.Models;
using TalvoDor.SmartGlyc.Models.Database;
using TalvoDor.SmartGlyc.Models.Mobile;
using TalvoDor.SmartGlyc.Requests;
using TalvoDor.SmartGlyc.Responses.Mobile;
using TalvoDor.SmartGlyc.Services;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace TalvoDor.SmartGlyc.Controllers
{
    [Authorize]
    public partial class PatientsDataController : ControllerBase
    {
        /// <summary>
        /// Returns readings and results for one patient between two timestamps, and refuses windows
        /// wider than the supported limit.
        /// </summary>
        [HttpPost("GetMeterData")]
        public async Task<MeterDataResponse?> GetMeterData(PatientsMeterDataRequest request)
        {
            // This error response is returned only when the window check fails; the success path
            // builds a fresh OK response.
            var result = new MeterDataResponse()
            {
                Result = MeterDataResponse.ResultOptions.ERROR,
                Message = $"Could not read meter data"
            };

            // Timestamps are in milliseconds, so dividing by 60000 gives minutes, and Math.Abs
            // makes the order of start and end irrelevant. For example, a difference of 7,200,000
            // gives 120 minutes, which is then compared with the limit.
            if (Math.Abs((request.StartTimestamp - request.EndTimestamp) / 60000) > Constants.MAX_SUPPORTED_MINUTES_DIFF)//Check if this is more than the supported minutes
            {
                result.Message = $"Difference between start {request.StartTimestamp} and end {request.EndTimestamp} is greater than {Constants.MAX_SUPPORTED_MINUTES_DIFF} minutes!";
                return result; //If it's too far away - return error
            }

            // GetData fills PatientMeterData and PatientMeterResults, so it must run before those
            // properties are read below.
            var pWeb = new PatientsWebData() { PatientId = request.PatientID, StartTimestamp = request.StartTimestamp, EndTimestamp = request.EndTimestamp };
            pWeb.GetData();

            return new MeterDataResponse()
            {
                Result = MeterDataResponse.ResultOptions.OK,
                Data = pWeb.PatientMeterData,
                PatientResults = pWeb.PatientMeterResults,
            };
        }

        /// <summary>
        /// Stores a batch of meter readings, assigning a patient to readings that lack one, then
        /// refreshes that patient's glucose average.
        /// </summary>
        [HttpPost("SaveBulkData")]
        public async Task<SaveBulkDataResponse?> SaveBulkData([FromBody] BulkMeterDataRequest r)
        {
            // The message reads r.BulkData.Count, so a request without BulkData fails here, before
            // any check.
            var result = new SaveBulkDataResponse()
            {
                Result = SaveBulkDataResponse.ResultOptions.ERROR,
                Message = $"Could not save bulk data {r.BulkData.Count}"
            };

            var data = r.BulkData;

            #region Update missing PatientId in data based on device
            //Check if all data point have a patient id assigned, if not update from device - NEEDED FOR BACKWORD COMPATIBILITY WITH DATA THAT DOES NOT INCLUDE PATIENT ID
            //Note: Devices can have two patients using them but unliekly
            bool check = data.Exists(x => x.PatientId == string.Empty);
            // Only ids equal to the empty string count as missing; null ids are not matched. An
            // empty list gives false, so First() below never runs on an empty batch.
            if (check) //Patiens data are missing
            {
                //Get Patient Id based on device from Db
                try
                {
                    // The inner catch rethrows, so any failure in the device lookup reaches the
                    // outer catch and becomes the error response.
                    try
                    {
                        // Only the first reading's device is looked up, and its patient is applied
                        // to every reading with an empty id. If no patient is found, those ids
                        // stay empty and the save still goes ahead.
                        var patientFromDevice = await Database.PatientsGlucoseData_GetPatientFromDevice(data.First().DeviceId);
                        if (patientFromDevice != null)
                        {
                            var PatientId = patientFromDevice.Id;
                            // Changing PatientId inside the loop is allowed because it edits
                            // items, not the list being enumerated.
                            foreach (var d in data.Where(x => x.PatientId == string.Empty))
                                d.PatientId = PatientId;
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                catch
                {
                    result.Message += ", Could not read PatientID from Sensor device";
                    return result;
                }
            }
            #endregion

            // Result is always OK here; IsOK carries the real outcome. The && short-circuits, so
            // the average is updated only after a successful save of a non-empty batch. An empty
            // batch yields just the save result. The average is computed for the first reading's
            // PatientId only.
            return new SaveBulkDataResponse()
            {
                Result = SaveBulkDataResponse.ResultOptions.OK,
                Message = $"Data saved {data.Count}",
                IsOK = await Database.SaveBulkMeterData(data) && (data.Count == 0 || await Database.UpdatePatientBloodGlucoseAVG(data.First().PatientId))
            };
        }

        /// <summary>
        /// Collects the warning configuration for a patient: thresholds, free-type data,
        /// connection-down data and its recovery prognosis.
        /// </summary>
        [HttpPost("GetWarning")]
        public async Task<WarningResponse?> PatientsDataController_GetWarning(WarningRequest request)
        {
            // When the patient makes the request, AssociatedId is used as the patient id. The !
            // operators only silence nullable warnings and do nothing at runtime.
            var pID = request.RequestedByPatient ? request.AssociatedId : request.PatientId; //If requested by patient use associated Id instead
            var pH = new PatientHandler(null, pID!);

            // Old logs are deleted on every warning request, before the reads below.
            await Database.DeleteOldLogsAsync(pID!);

            var thresholds = await Database.GetThresholdsAsync(pID!);
            var freeTypeData = await Database.GetFreeTypeDataAsync(pID!);
            var connDownData = await Database.GetConnectionDownDataAsync(pID!);
            var connDownPrognosisData = await DataBaseHandler.GetConnectionDownPrognosisAsync(pID!);

            // PatientId in the response comes from the handler's loaded patient, not directly from
            // pID.
            return new WarningResponse()
            {
                Result = WarningResponse.ResultOptions.OK,
                PatientId = pH.Patient.Id,
                Thresholds = thresholds,
                FreeType = freeTypeData,
                ConnectionDown = connDownData,
                ConnectionDownRecovery = connDownPrognosisData
            };
        }

        /// <summary>
        /// Builds a PDF of a patient's meter data for a time window and returns its bytes in
        /// Content.
        /// </summary>
        [HttpPost("ExportMeterData")]
        public async Task<ExportMeterDataResponse?> ExportMeterData(PatientsMeterDataRequest request)
        {
            // A successful export keeps this initial Result and Message; only the catch block
            // changes them.
            var result = new ExportMeterDataResponse()
            {
                Result = ExportMeterDataResponse.ResultOptions.OK,
                Message = "Test"
            };

            // Any exception from the handlers, the language lookup, the data load or PDF
            // generation lands in the catch block. This includes an empty reading list, since
            // CreatePdfMD calls First().
            try
            {
                var pH = new PatientHandler(null, request.PatientID!);

                var dH = new DeviceHandler(request.DeviceID!);

                var lang = pH.GetPatientLanguageStrings();

                // The handler's Patient.Id is used for the query instead of the raw request id.
                var data = Database.PatientsMeterData_GetData(pH.Patient.Id, request.StartTimestamp, request.EndTimestamp);

                //Generate PDF file
                result.Content = CreatePdfMD(data, lang, pH.Patient, dH.Device);
            }
            catch (Exception ex)
            {
                result.Message = ex.Message;
                result.Result = ExportMeterDataResponse.ResultOptions.ERROR;
            }

            return result;
        }

        /// <summary>
        /// Requires a non-empty list ordered by reading time: First() and Last() define the
        /// reported period and the results range, and First() throws InvalidOperationException on
        /// an empty list.
        /// </summary>
        private byte[] CreatePdfMD(List<PatientsMeterData> data, BaseLanguageStrings lang, Patient patient, Device device)
        {
            //Get results data
            var input = JsonFormatter.Format(data);
            // Supplies the two chart images placed on the second page.
            var synthesisResult = FormatterBGAChart_PDF(data);
            // Results are fetched for the span between the first and last readings, so
            // out-of-order data would narrow or invert that range.
            var meterResults = Database.PatientsMeterResults_GetData(patient.Id, data.First().ReadingTimestamp, data.Last().ReadingTimestamp);
            // Supplies the general and night/meal images placed on the third page.
            var metricsPdfResult = FormatterPatientMetricsPDF(patient, device, data.First(), data.Last(), false, meterResults, lang);
            var sensorsList = Database.PatientsMeterSensorInfo_GetData(input.StartTimestamp, input.EndTimestamp, input.PatientId, input.DeviceId);

            // Pages are emitted in order: an A4 results table, an A3 landscape chart page and an
            // A4 metrics page. GeneratePdf renders them into a byte array.
            return Document.Create(doc =>
            {
                doc.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(1, Unit.Centimetre);
                    page.PageColor(Colors.White);
                    // The small default font helps the eight-column table fit across an A4 page.
                    page.DefaultTextStyle(x => x.FontSize(5));

                    page.Content()
                    .Column(c =>
                    {
                        c.Item()
                        .AlignCenter()
                        .Text(lang.GlicemicIndex)
                        .SemiBold().FontSize(8).FontColor(Colors.Blue.Darken4);

                        // An empty item with bottom padding works as a vertical spacer.
                        c.Item().PaddingBottom(5);
                        c.Item().AlignCenter().Text(lang.Period);
                        c.Item().AlignCenter().Text($"{data.First().ReadingDateTimeString} - {data.Last().ReadingDateTimeString}");

                        c.Item().PaddingBottom(5);

                        c.Item()
                        .AlignCenter()
                        .Table(table =>
                        {
                            // Widths are relative: eight columns total 9 units, so the note column
                            // gets 2/9 of the table width and each other column 1/9.
                            table.ColumnsDefinition(c =>
                            {
                                c.RelativeColumn(1); //..number
                                c.RelativeColumn(1); //..Time
                                c.RelativeColumn(1); //..bg vale
                                c.RelativeColumn(1); //..unit
                                c.RelativeColumn(1); //..warning
                                c.RelativeColumn(1); //..Event type
                                c.RelativeColumn(1); //..setting+
                                c.RelativeColumn(2); //..note+
                            });

                            #region Data
                            //Table Header
                            table.Header(header =>
                            {
                                // The header order must match the value order at the row loop, or
                                // labels and values will not line up.
                                header.Cell().Border(1).BorderColor(Colors.Grey.Medium).Padding(5).Text($"{lang.Number}").Bold();
                                header.Cell().Border(1).BorderColor(Colors.Grey.Medium).Padding(5).Text($"{lang.DateTime}").Bold();
                                header.Cell().Border(1).BorderColor(Colors.Grey.Medium).Padding(5).Text($"{lang.BloodSugarValue}").Bold();
                                header.Cell().Border(1).BorderColor(Colors.Grey.Medium).Padding(5).Text($"{lang.Unit}").Bold();
                                header.Cell().Border(1).BorderColor(Colors.Grey.Medium).Padding(5).Text($"{lang.Flag}").Bold();
                                header.Cell().Border(1).BorderColor(Colors.Grey.Medium).Padding(5).Text($"{lang.Status}").Bold();
                                header.Cell().Border(1).BorderColor(Colors.Grey.Medium).Padding(5).Text($"{lang.Settings}").Bold();
                                header.Cell().Border(1).BorderColor(Colors.Grey.Medium).Padding(5).Text($"{lang.Note}").Bold();
                            });

                            //Table rows: one per result
                            foreach (var r in meterResults)
                            {
                                // QuestPDF fills cells left to right and wraps at the column
                                // count, so each result's eight values form exactly one row.
                                // Interpolation turns null fields into empty text.
                                foreach (var text in new[] { $"{r.ID}", r.Datetime, $"{r.Value}", r.Unit, r.Flag, r.Status, r.Settings, r.Note })
                                {
                                    table.Cell().Border(1).BorderColor(Colors.Grey.Medium).Padding(5).Text($"{text}");
                                }
                            }
                            #endregion
                        });
                    });
                });

                doc.Page(page =>
                {
                    // Landscape A3 gives the charts more width than the A4 pages.
                    page.Size(PageSizes.A3.Landscape());
                    page.Margin(1, Unit.Centimetre);
                    page.PageColor(Colors.White);
                    page.DefaultTextStyle(x => x.FontSize(5));

                    page.Content()
                        .Column(c =>
                        {
                            c.Item()
                            .AlignCenter()
                            .Text(lang.GlicemicIndex)
                            .SemiBold().FontSize(8).FontColor(Colors.Blue.Darken4);

                            c.Item().PaddingBottom(5);
                            c.Item().AlignCenter().Text(lang.Period);
                            c.Item().AlignCenter().Text($"{data.First().ReadingDateTimeString} - {data.Last().ReadingDateTimeString}");

                            c.Item().PaddingBottom(5);

                            // The sorted chart is scaled to fit the page width; the time chart
                            // below uses QuestPDF's default image scaling.
                            c.Item().AlignMiddle().Image(synthesisResult.ChartBySortImage, ImageScaling.FitWidth);

                            c.Item().AlignMiddle().Image(synthesisResult.ChartByTimeImage);
                        });
                });

                doc.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(1, Unit.Centimetre);
                    page.PageColor(Colors.White);
                    page.DefaultTextStyle(x => x.FontSize(5));

                    page.Content()
                        .Column(c =>
                        {
                            c.Item()
                            .AlignCenter()
                            .Text(lang.GlicemicIndex)
                            .SemiBold().FontSize(8).FontColor(Colors.Blue.Darken4);

                            c.Item().PaddingBottom(5);
                            c.Item().AlignCenter().Text(lang.Period);
                            c.Item().AlignCenter().Text($"{data.First().ReadingDateTimeString} - {data.Last().ReadingDateTimeString}");

                            c.Item().PaddingBottom(5);

                            c.Item().AlignMiddle().Image(metricsPdfResult.PatientGeneralData);

                            // A fixed 10 mm item separates the two metrics images.
                            c.Item().Height(10, Unit.Millimetre);
                            c.Item().AlignMiddle().Image(metricsPdfResult.PatientNightAndMealData);
                        });
                });
            }).GeneratePdf();
        }
    }
}
