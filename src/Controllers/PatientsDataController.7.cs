/*
 * Lays out the PDF meter-data table's columns and draws its bold header row. The header titles
 * come from the language set for the current request.
 */
using Microsoft.AspNetCore.Mvc;
using TalvoDor.SmartGlyc.Language;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace TalvoDor.SmartGlyc.Controllers
{
    public partial class PatientsDataController : ControllerBase
    {
        private BaseLanguageStrings lang => LanguageManager.Instance.Current;

        /// <summary>
        /// The six columns of ComposeMeterDataTable: id, date/time, value, unit, slot, status.
        /// </summary>
        private void DefineMeterDataColumns(TableColumnsDefinitionDescriptor columns)
        {
            // The id column is a fixed 40 points wide. The other five share the rest in the ratio
            // 2:1:1:2:2. For example, with 360 points left over, each share is 45 points, giving
            // 90, 45, 45, 90 and 90.
            columns.ConstantColumn(40);
            columns.RelativeColumn(2);
            columns.RelativeColumn(1);
            columns.RelativeColumn(1);
            columns.RelativeColumn(2);
            columns.RelativeColumn(2);
        }

        private void ComposeMeterDataHeader(TableCellDescriptor header)
        {
            foreach (var title in new[] { lang.Number, lang.DateTime, lang.BloodSugarValue, lang.Unit, lang.Flag, lang.Status })
            {
                // Each header cell gets a grey border, 5 points of padding and bold 6-point text.
                header.Cell().Border(1).BorderColor(Colors.Grey.Lighten1).Padding(5).Text(title).Bold().FontSize(6);
            }
        }
    }
}
