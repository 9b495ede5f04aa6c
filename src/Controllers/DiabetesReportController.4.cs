/*
 * Builds parts of the PDF meter-data table with QuestPDF: a header row of localized column titles,
 * and shared cell styles. Titles come from a language-strings object, which the lang property
 * reads from the language manager.
 */
using Microsoft.AspNetCore.Mvc;
using TalvoDor.SmartGlyc.Language;
using TalvoDor.SmartGlyc.Models.Database;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
namespace TalvoDor.SmartGlyc.Controllers
{
    public partial class DiabetesReportController : ControllerBase
    {
        private static void ComposeMeterDataHeader(TableCellDescriptor header, BaseLanguageStrings lang)
        {
            // Array order is the left-to-right order of the eight header cells.
            var titles = new[]
            {
                lang.Number,
                lang.DateTime,
                lang.BloodSugarValue,
                lang.Unit,
                lang.Flag,
                lang.Status,
                lang.Settings,
                lang.Note
            };

            foreach (var title in titles)
            {
                // A null title becomes empty text, so its bordered cell still appears and later
                // titles keep their columns.
                header.Cell()
                    .Border(1)
                    .BorderColor(Colors.Grey.Medium)
                    .Padding(3)
                    .Text(title ?? "")
                    .Bold()
                    .FontSize(6);
            }
        }

        /// <summary>
        /// Read on every access, so it follows the manager's current language.
        /// </summary>
        private BaseLanguageStrings lang => LanguageManager.Instance.Current;

        /// <summary>
        /// A bordered, padded table cell; the second form fills it with the given background.
        /// </summary>
        private static IContainer CellStyle(IContainer container)
        {
            return container.Border(1).BorderColor(Colors.Grey.Lighten1).Padding(3);
        }

        private static IContainer CellStyle(IContainer container, Color background)
        {
            // Background goes outside the border and padding, so the colour fills the whole cell.
            return CellStyle(container.Background(background));
        }
    }
}
