using Microsoft.AspNetCore.Mvc;
using TalvoDor.SmartGlyc.Language;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace TalvoDor.SmartGlyc.Controllers
{
    public partial class DiabetesReportController : ControllerBase
    {
        private sealed partial class aj
        {
            /// <summary>
            /// The controller whose _Request, _User and _SysConfig ha reads.
            /// </summary>
            internal DiabetesReportController gy = null!;

            internal BaseLanguageStrings lang => LanguageManager.Instance.Current;

            /// <summary>
            /// Headers of ha's six columns: id, date/time, value, unit, period, flag.
            /// </summary>
            internal void hb(TableCellDescriptor header)
            {
                foreach (var title in new[] { lang.Number, lang.DateTime, lang.BloodSugarValue, lang.Unit, lang.Flag, lang.Status })
                {
                    header.Cell().Border(1f).BorderColor(Colors.Grey.Lighten1).Padding(3f).Text(title).FontSize(6f);
                }
            }
        }
    }
}
