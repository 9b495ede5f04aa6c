/*
 * Builds the PNG images placed in the PDF export, using SkiaSharp. FormatterBGAChart_PDF turns
 * readings into two line charts through Chart, and FormatterPatientMetricsPDF turns computed
 * results into two text tables through TextTable. Both drawing helpers draw on a fresh surface
 * that Png snapshots into PNG bytes. Values are shown in the system_config unit.
 */
using SkiaSharp;
using TalvoDor.SmartGlyc.Language;
using TalvoDor.SmartGlyc.Models.Database;
using TalvoDor.SmartGlyc.Models.FontEnd;
using TalvoDor.SmartGlyc.Models.Mobile;
using TalvoDor.SmartGlyc.Services;

namespace TalvoDor.SmartGlyc.Controllers
{
    /// <summary>
    /// The mobile API's data access and the images of its PDF export.
    /// </summary>
    public partial class PatientsDataController
    {
        /// <summary>
        /// As a member, Database.X binds here rather than to the TalvoDor.SmartGlyc.Database namespace.
        /// </summary>
        private DataBaseHandler Database { get; } = new DataBaseHandler();

        /// <summary>
        /// The readings' values in the system unit over time and sorted low to high, with the patient's
        /// over-range limits as lines.
        /// </summary>
        private (byte[] ChartByTimeImage, byte[] ChartBySortImage) FormatterBGAChart_PDF(List<PatientsMeterData> data)
        {
            // Expects at least one reading. First() throws on an empty list, and the patient is
            // taken from the first reading. The over-range bounds are the last entry Slots
            // returns.
            var overRange = DataBaseHandler.Slots(DataBaseHandler.GetPatient(data.First().PatientId!)).Last();
            var unit = DataBaseHandler.SystemConfig.Unit;
            // Readings with no value in the system unit are dropped. Each point pairs the
            // reading's timestamp, as x, with its converted value.
            var points = data.Where(d => DataBaseHandler.SystemValue(d, unit) != null).Select(d => ((double)d.ReadingTimestamp, DataBaseHandler.SystemValue(d, unit)!.Value)).ToList();
            // The values are ordered low to high and placed at x = 0, 1, 2…, so the second chart
            // shows the spread of the values rather than the time.
            var sorted = points.Select(p => p.Item2).Order().Select((v, i) => ((double)i, v)).ToList();
            return (Chart(points, overRange.Min, overRange.Max, data.First().ReadingDateTimeString, data.Last().ReadingDateTimeString),
                Chart(sorted, overRange.Min, overRange.Max, "1", $"{sorted.Count}"));
        }

        /// <summary>
        /// The patient's figures as ReportDataController.Get computes them, and per meal slot and night the
        /// count, average and how many readings were high and low. The caller's flag changes nothing here.
        /// </summary>
        private (byte[] PatientGeneralData, byte[] PatientNightAndMealData) FormatterPatientMetricsPDF(Patient patient, Device device, PatientsMeterData first, PatientsMeterData last, bool flag, List<ReportDataDTO> results, BaseLanguageStrings lang)
        {
            // Only readings whose value parsed carry a Status
            var unit = DataBaseHandler.SystemConfig.Unit;
            // Only results with a Status feed the average and the deviation. The same count is
            // used as the divisor in the deviation.
            var values = results.Where(r => r.Status != null).Select(r => r.Value).ToList();
            double average = values.DefaultIfEmpty().Average();
            // This is the population standard deviation: the mean squared distance from the
            // average, divided by n rather than n − 1.
            double deviation = Math.Sqrt(values.Sum(x => (x - average) * (x - average)) / values.Count);
            // This estimates A1C from the average glucose. The mmol/L constants are the mg/dL ones
            // divided by 18. Example: an average of 154 mg/dL gives (154 + 46.7) / 28.7 ≈ 6.99%.
            double a1c = unit == "mg/dL" ? (average + 46.7) / 28.7 : (average + 2.594) / 1.5944;
            var general = new List<string[]>
            {
                new[] { lang.Name, $"{patient.Name}" },
                new[] { lang.MedicalRecordNumber, $"{patient.Case}" },
                new[] { lang.HeaderCell_Device, device.Id },
                new[] { lang.Period, $"{first.ReadingDateTimeString} - {last.ReadingDateTimeString}" },
                new[] { lang.NumberOfDetections, $"{results.Count}" },
                new[] { lang.AverageValue, $"{(unit == "mg/dL" ? Math.Round(average, 0) : Math.Round(average, 1))} {unit}" },
                new[] { lang.StandardDeviation, $"{Math.Round(deviation, 1)}" },
                new[] { lang.A1C, $"{Math.Round(a1c, 2)}%" },
            };
            // The first row holds the column titles. Each of the seven slot rows below it has the
            // label, count, average, high count and low count.
            var meals = new List<string[]> { new[] { lang.Flag, lang.Times, lang.AverageValue, lang.HighBloodSugar, lang.LowBloodSugar } };
            foreach (var (slot, label) in new[] { ("BreakfastBefore", lang.BreakfastBeforce), ("BreakfastAfter", lang.BreakfastAfter), ("LunchBefore", lang.LunchBeforce), ("LunchAfter", lang.LunchAfter), ("DinnerBefore", lang.DinnerBeforce), ("DinnerAfter", lang.DinnerAfter), ("Night", lang.SleepBeforce) })
            {
                // A result counts toward a slot when its Flag equals the slot's key. "Night" is
                // labelled with lang.SleepBeforce.
                var inSlot = results.Where(r => r.Flag == slot && r.Status != null).ToList();
                // An empty slot shows "-" as its average, so Average is never called on an empty
                // list.
                meals.Add(new[] { label, $"{inSlot.Count}", inSlot.Count > 0 ? $"{Math.Round(inSlot.Average(r => r.Value), 1)}" : "-", $"{inSlot.Count(r => r.Status == "TooHigh")}", $"{inSlot.Count(r => r.Status == "TooLow")}" });
            }
            return (TextTable(general), TextTable(meals));
        }

        /// <summary>
        /// A line chart of the points with the low and high limits as lines; from and to label the x axis ends.
        /// </summary>
        private static byte[] Chart(List<(double X, double Y)> points, double low, double high, string from, string to)
        {
            // The image is W × H pixels, with a margin of M pixels around the plot area.
            const int W = 1600, H = 450, M = 60;
            using var surface = SKSurface.Create(new SKImageInfo(W, H));
            var canvas = surface.Canvas;
            canvas.Clear(SKColors.White);
            // spanX is at least 1, so a single point or equal x values never divide by zero. The y
            // axis starts at 0 and tops out 10% above the larger of the highest point and the high
            // limit. For example, a highest point of 200 with a limit of 180 gives maxY = 220.
            double minX = points.Min(p => p.X), spanX = Math.Max(points.Max(p => p.X) - minX, 1), maxY = Math.Max(points.Max(p => p.Y), high) * 1.1;
            float X(double x) => (float)(M + (x - minX) / spanX * (W - 2 * M));
            // The pixel y axis points down, so a value is measured up from the bottom margin. With
            // maxY = 220, a value of 110 maps to 450 − 60 − 0.5 × 330 = 225.
            float Y(double y) => (float)(H - M - y / maxY * (H - 2 * M));
            using var font = new SKFont(SKTypeface.Default, 20);
            using var paint = new SKPaint { IsAntialias = true, StrokeWidth = 2, Color = SKColors.Gray };
            canvas.DrawLine(M, H - M, W - M, H - M, paint);
            canvas.DrawLine(M, M / 2, M, H - M, paint);
            canvas.DrawText(from, M, H - M / 3, SKTextAlign.Left, font, paint);
            canvas.DrawText(to, W - M, H - M / 3, SKTextAlign.Right, font, paint);
            // The high limit is drawn in red and the low limit in orange, each as a full-width
            // line with its value printed left of the y axis.
            foreach (var (limit, color) in new[] { (high, SKColors.Red), (low, SKColors.Orange) })
            {
                paint.Color = color;
                canvas.DrawLine(M, Y(limit), W - M, Y(limit), paint);
                canvas.DrawText($"{limit}", M - 5, Y(limit) + 7, SKTextAlign.Right, font, paint);
            }
            paint.Color = SKColors.RoyalBlue;
            // Each point gets a dot, and each point after the first is joined to the one before
            // it, in list order.
            for (int i = 0; i < points.Count; i++)
            {
                canvas.DrawCircle(X(points[i].X), Y(points[i].Y), 4, paint);
                if (i > 0)
                {
                    canvas.DrawLine(X(points[i - 1].X), Y(points[i - 1].Y), X(points[i].X), Y(points[i].Y), paint);
                }
            }
            return Png(surface);
        }

        /// <summary>
        /// The rows as text in equal columns, a line under each row.
        /// </summary>
        private static byte[] TextTable(List<string[]> rows)
        {
            const int W = 1400, RowHeight = 44;
            // The height fits every row at 44 pixels, plus 8 pixels so the last separator line is
            // not cut off.
            using var surface = SKSurface.Create(new SKImageInfo(W, rows.Count * RowHeight + 8));
            surface.Canvas.Clear(SKColors.White);
            using var font = new SKFont(SKTypeface.Default, 24);
            using var text = new SKPaint { IsAntialias = true, Color = SKColors.Black };
            using var line = new SKPaint { Color = SKColors.LightGray };
            for (int r = 0; r < rows.Count; r++)
            {
                for (int c = 0; c < rows[r].Length; c++)
                {
                    // Each row is split into as many equal columns as it has cells. The integer
                    // math puts cell c of a five-cell row at 10 + c × 276 pixels. The text
                    // baseline sits 12 pixels above the row's line.
                    surface.Canvas.DrawText(rows[r][c], 10 + c * (W - 20) / rows[r].Length, (r + 1) * RowHeight - 12, SKTextAlign.Left, font, text);
                }
                surface.Canvas.DrawLine(0, (r + 1) * RowHeight, W, (r + 1) * RowHeight, line);
            }
            return Png(surface);
        }

        private static byte[] Png(SKSurface surface)
        {
            // The snapshot and the encoded data are disposed when the method returns. ToArray
            // copies the bytes out first.
            using var image = surface.Snapshot();
            using var png = image.Encode(SKEncodedImageFormat.Png, 100);
            return png.ToArray();
        }
    }
}
