// Stand-in for QuestPDF (not served by any registry here): lays out all pages first, then draws them into a PDF with SkiaSharp.
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Drawing;

internal sealed class DocumentContainer : IDocumentContainer
{
    public readonly List<PageDescriptor> Pages = [];

    public void Page(Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        Pages.Add(page);
    }
}

internal static class Renderer
{
    public static void Render(IDocument document, Stream stream)
    {
        var container = new DocumentContainer();
        document.Compose(container);

        // Layout: the content of every page definition is split into as many sheets as it needs.
        var ctx = new Ctx();
        List<(PageDescriptor Page, Piece Content, float Top, float Room)> sheets = [];
        foreach (var page in container.Pages)
        {
            ctx.Style = page.Style;
            float width = page.Width - 2 * page.MarginSize, area = page.Height - 2 * page.MarginSize;
            float top = Part(page.HeaderSlot, ctx, width, area).H, room = Math.Max(0, area - top - Part(page.FooterSlot, ctx, width, area).H);
            sheets.AddRange(page.ContentSlot.Split(ctx, width, room, room).Where(p => p != Piece.Skip).Select(p => (page, p, top, room)));
        }

        // Drawing: headers and footers are laid out again on every sheet, now that the page numbers are known.
        var metadata = SKDocumentPdfMetadata.Default;
        metadata.Title = document.Title ?? "";
        metadata.Creation = metadata.Modified = DateTime.Now;
        using var output = new SKManagedWStream(stream, false);
        using var pdf = SKDocument.CreatePdf(output, metadata);
        ctx.Total = sheets.Count;
        for (int i = 0; i < sheets.Count; i++)
        {
            var (page, content, top, room) = sheets[i];
            (ctx.Page, ctx.Style) = (i + 1, page.Style);
            float m = page.MarginSize, width = page.Width - 2 * m, area = page.Height - 2 * m;
            var canvas = pdf.BeginPage(page.Width, page.Height);
            Element.Fill(canvas, new SKRect(0, 0, page.Width, page.Height), page.Color?.Sk ?? SKColors.Transparent);

            var header = Part(page.HeaderSlot, ctx, width, area);
            var footer = Part(page.FooterSlot, ctx, width, area);
            header.Paint?.Invoke(canvas, new SKRect(m, m, m + width, m + header.H));
            content.Paint?.Invoke(canvas, new SKRect(m, m + top, m + width, m + top + room));
            footer.Paint?.Invoke(canvas, new SKRect(m, page.Height - m - footer.H, m + width, page.Height - m));
            pdf.EndPage();
        }

        pdf.Close();
    }

    private static Piece Part(Slot slot, Ctx ctx, float width, float height) => slot.Split(ctx, width, height, height).First(p => p != Piece.Skip);
}
