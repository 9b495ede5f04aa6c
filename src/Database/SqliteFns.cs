using System.Globalization;
using System.Text.RegularExpressions;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace TalvoDor.SmartGlyc.Database
{
    public static class SqliteFns
    {
        public static ProtectedPdfDocument CreateProtectedPdfDocument(string title, string fileName, string unit)
        {
            return new ProtectedPdfDocument(title);
        }

        /// <summary>
        /// Writes the header's small HTML (one span styled with font-size and color, "&lt;br/&gt;" between
        /// lines) into the container at the given width. Done when it returns: the caller awaits it in an async void lambda.
        /// </summary>
        public static Task Html_to_pdf_canvas(string html, string fontFamily, float fontSize, float width, Unit unit, IContainer container)
        {
            var size = Regex.Match(html, @"font-size:\s*([\d.]+)pt");
            var color = Regex.Match(html, @"color:\s*(#[0-9A-Fa-f]+)").Groups[1].Value;
            var lines = Regex.Replace(html, "</?span[^>]*>", "").Split("<br/>");
            container.Width(width, unit).Column(column =>
            {
                foreach (var line in lines)
                {
                    column.Item().Text(line).FontSize(size.Success ? float.Parse(size.Groups[1].Value, CultureInfo.InvariantCulture) : fontSize).FontColor(color);
                }
            });
            return Task.CompletedTask;
        }
    }
}
