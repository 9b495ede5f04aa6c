// Stand-in for QuestPDF (not served by any registry here): the element tree and its paging, written for this project.
using QuestPDF.Elements.Table;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Drawing;

/// <summary>What a layout pass needs besides the space: default text style, page counters, text alignment.</summary>
internal sealed class Ctx
{
    public TextStyle Style = TextStyle.Default;
    public int Page = 1, Total = 1;
    public float? TextAlign;
}

/// <summary>The share of an element on one page: its size, and how to paint it into the box it is given.</summary>
internal sealed class Piece(float width, float height, Action<SKCanvas, SKRect>? paint)
{
    /// <summary>Skip: nothing on this page, the element starts on the next one.</summary>
    public static readonly Piece Skip = new(0, 0, null), Empty = new(0, 0, null);

    public readonly float W = width, H = height;
    public readonly Action<SKCanvas, SKRect>? Paint = paint;
}

internal abstract class Element
{
    protected const float Eps = 0.01f;

    /// <summary>Splits the element into page pieces: the first in <paramref name="first"/> height, the others in <paramref name="next"/> each.</summary>
    public abstract List<Piece> Split(Ctx ctx, float width, float first, float next);

    protected static List<Piece> Map(List<Piece> pieces, Func<Piece, Piece> change) => pieces.Select(p => p == Piece.Skip ? p : change(p)).ToList();

    /// <summary>An unbreakable piece, moved to the next page when it does not fit and a fresh page has more room.</summary>
    protected static List<Piece> Keep(float first, float next, Func<float, Piece> measure)
    {
        var piece = measure(first);
        return piece.H > first + Eps && first < next - Eps ? [Piece.Skip, measure(next)] : [piece];
    }

    protected static Piece First(List<Piece> pieces) => pieces.First(p => p != Piece.Skip);

    public static void Fill(SKCanvas canvas, SKRect rect, SKColor color)
    {
        using var paint = new SKPaint { Color = color };
        canvas.DrawRect(rect, paint);
    }

    /// <summary>Shares a width between constant and relative parts.</summary>
    protected static float[] Widths(IList<(float Constant, float Relative)> parts, float width)
    {
        float rest = Math.Max(0, width - parts.Sum(p => p.Constant)), relative = parts.Sum(p => p.Relative);
        return parts.Select(p => p.Constant + (relative > 0 ? rest * p.Relative / relative : 0)).ToArray();
    }
}

/// <summary>An IContainer: holds one child; empty, it takes no space.</summary>
internal class Slot : Element, IContainer
{
    public Element? Child;

    /// <summary>For the inner slot of a decorator: the decorator, and the slot that holds it.</summary>
    public Decorator? Owner;
    public Slot? Parent;

    public static Slot Of(IContainer container) => (Slot)container;

    public override List<Piece> Split(Ctx ctx, float width, float first, float next) => Child?.Split(ctx, width, first, next) ?? [Piece.Empty];
}

internal sealed class TableCell : Slot, ITableCellContainer
{
    public int Span = 1;
}

/// <summary>Wraps the next child in its outer slot; chaining goes on in <see cref="Inner"/>.</summary>
internal abstract class Decorator : Element
{
    protected Decorator(Slot outer)
    {
        Inner = new Slot { Parent = outer, Owner = this };
        outer.Child = this;
    }

    public Slot Inner { get; }

    /// <summary>The child's pieces, each painted by <paramref name="paint"/> (which paints the child itself).</summary>
    protected List<Piece> Wrap(Ctx ctx, float width, float first, float next, Action<SKCanvas, SKRect, Piece> paint) =>
        Map(Inner.Split(ctx, width, first, next), p => new Piece(p.W, p.H, (c, box) => paint(c, box, p)));

}

internal sealed class PaddingBox(Slot outer, float left, float top, float right, float bottom) : Decorator(outer)
{
    public override List<Piece> Split(Ctx ctx, float width, float first, float next) =>
        Map(Inner.Split(ctx, Math.Max(0, width - left - right), first - top - bottom, next - top - bottom), p => new Piece(p.W + left + right, p.H + top + bottom,
            (c, box) => p.Paint?.Invoke(c, new SKRect(box.Left + left, box.Top + top, box.Right - right, box.Bottom - bottom))));
}

internal sealed class BackgroundBox(Slot outer, SKColor color) : Decorator(outer)
{
    public override List<Piece> Split(Ctx ctx, float width, float first, float next) => Wrap(ctx, width, first, next, (c, box, p) =>
    {
        Fill(c, box, color);
        p.Paint?.Invoke(c, box);
    });
}

/// <summary>Lines centred on the edges of the box; chained Border* and BorderColor calls share one.</summary>
internal sealed class BorderBox(Slot outer) : Decorator(outer)
{
    private SKColor color = SKColors.Black;
    private float left, top, right, bottom;

    public static BorderBox For(IContainer container) => Slot.Of(container) is { Owner: BorderBox border, Child: null } ? border : new BorderBox(Slot.Of(container));

    public Slot Widen(float l, float t, float r, float b, float value, SKColor? newColor = null)
    {
        (left, top, right, bottom) = (Math.Max(left, l * value), Math.Max(top, t * value), Math.Max(right, r * value), Math.Max(bottom, b * value));
        color = newColor ?? color;
        return Inner;
    }

    public override List<Piece> Split(Ctx ctx, float width, float first, float next) => Wrap(ctx, width, first, next, (c, box, p) =>
    {
        p.Paint?.Invoke(c, box);
        float l = box.Left - left / 2, t = box.Top - top / 2, r = box.Right + right / 2, b = box.Bottom + bottom / 2;
        foreach (var (size, edge) in new[] { (top, new SKRect(l, t, r, t + top)), (bottom, new SKRect(l, b - bottom, r, b)), (left, new SKRect(l, t, l + left, b)), (right, new SKRect(r - right, t, r, b)) })
        {
            if (size > 0)
            {
                Fill(c, edge, color);
            }
        }
    });
}

/// <summary>Places the child by its own size in the box: x and y are 0 (start), 0.5 (centre) or 1 (end).</summary>
internal sealed class AlignBox(Slot outer, float? x, float? y) : Decorator(outer)
{
    public override List<Piece> Split(Ctx ctx, float width, float first, float next)
    {
        var saved = ctx.TextAlign;
        ctx.TextAlign = x ?? saved;
        var parts = Inner.Split(ctx, width, first, next);
        ctx.TextAlign = saved;
        return Map(parts, p => new Piece(x.HasValue ? width : p.W, p.H, (c, box) =>
        {
            float dx = Math.Max(0, box.Width - p.W) * (x ?? 0), dy = Math.Max(0, box.Height - p.H) * (y ?? 0);
            p.Paint?.Invoke(c, new SKRect(box.Left + dx, box.Top + dy, x.HasValue ? box.Left + dx + p.W : box.Right, y.HasValue ? box.Top + dy + p.H : box.Bottom));
        }));
    }
}

/// <summary>A fixed width and/or height for the child; with a height it does not break.</summary>
internal sealed class SizeBox(Slot outer, float? width, float? height) : Decorator(outer)
{
    public override List<Piece> Split(Ctx ctx, float available, float first, float next)
    {
        float w = Math.Min(width ?? available, available);
        if (height is not float h)
        {
            return Map(Inner.Split(ctx, w, first, next), p => Sized(p, w, p.H, false));
        }

        return Keep(first, next, _ =>
        {
            var p = First(Inner.Split(ctx, w, h, h));
            return Sized(p, width.HasValue ? w : p.W, h, true);
        });
    }

    private static Piece Sized(Piece p, float w, float h, bool fixedHeight) =>
        new Piece(w, h, (c, box) => p.Paint?.Invoke(c, new SKRect(box.Left, box.Top, box.Left + Math.Min(w, box.Width), fixedHeight ? box.Top + h : box.Bottom)));
}

/// <summary>Marks a table header cell that is drawn on the table's first page only.</summary>
internal sealed class ShowOnceBox(Slot outer) : Decorator(outer)
{
    public override List<Piece> Split(Ctx ctx, float width, float first, float next) => Inner.Split(ctx, width, first, next);
}

internal sealed class LineElement(float thickness) : Element
{
    public SKColor Color = SKColors.Black;

    public override List<Piece> Split(Ctx ctx, float width, float first, float next) =>
        Keep(first, next, _ => new Piece(width, thickness, (c, box) => Fill(c, new SKRect(box.Left, box.Top, box.Right, box.Top + thickness), Color)));
}

/// <summary>A PNG (or other encoded) image kept at its aspect ratio: FitArea inside the space left, FitWidth to the width (at most a page high).</summary>
internal sealed class ImageElement(byte[]? data, ImageScaling scaling) : Element
{
    private readonly SKImage? image = data == null || data.Length == 0 ? null : SKImage.FromEncodedData(data);

    public override List<Piece> Split(Ctx ctx, float width, float first, float next)
    {
        if (image == null)
        {
            return [Piece.Empty];
        }

        float nextScale = Math.Min(width / image.Width, next / image.Height);
        float firstScale = scaling == ImageScaling.FitArea ? Math.Min(width / image.Width, Math.Max(0, first) / image.Height) : nextScale;
        bool moves = first < next - Eps && (firstScale * image.Height > first + Eps || firstScale < nextScale / 2);
        return moves ? [Piece.Skip, Scaled(nextScale)] : [Scaled(firstScale)];
    }

    private Piece Scaled(float scale)
    {
        float w = image!.Width * scale, h = image.Height * scale;
        return new Piece(w, h, (c, box) => c.DrawImage(image, new SKRect(box.Left, box.Top, box.Left + w, box.Top + h), new SKSamplingOptions(SKCubicResampler.Mitchell), null));
    }
}

/// <summary>Items one under another; breaks between items and inside items that can break.</summary>
internal sealed class ColumnElement : Element
{
    public readonly List<Slot> Items = [];

    public override List<Piece> Split(Ctx ctx, float width, float first, float next)
    {
        List<List<(Piece Part, float Y)>> pages = [[]];
        float y = 0, room = first;
        foreach (var item in Items)
        {
            var parts = item.Split(ctx, width, Math.Max(0, room - y), next);
            for (int i = 0; i < parts.Count; i++)
            {
                if (i > 0)
                {
                    pages.Add([]);
                    (y, room) = (0, next);
                }

                if (parts[i] != Piece.Skip)
                {
                    pages[^1].Add((parts[i], y));
                    y += parts[i].H;
                }
            }
        }

        return pages.Select((page, k) => k == 0 && page.Count == 0 && pages.Count > 1 ? Piece.Skip : Stack(page)).ToList();
    }

    private static Piece Stack(List<(Piece Part, float Y)> page) =>
        new Piece(page.Select(e => e.Part.W).DefaultIfEmpty(0).Max(), page.Count == 0 ? 0 : page[^1].Y + page[^1].Part.H, (c, box) =>
        {
            foreach (var (part, y) in page)
            {
                part.Paint?.Invoke(c, new SKRect(box.Left, box.Top + y, box.Right, box.Top + y + part.H));
            }
        });
}

/// <summary>Items side by side, as tall as the tallest; each item pages on in its own width.</summary>
internal sealed class RowElement : Element
{
    public readonly List<(Slot Slot, float Constant, float Relative)> Items = [];

    public override List<Piece> Split(Ctx ctx, float width, float first, float next)
    {
        var widths = Widths(Items.Select(i => (i.Constant, i.Relative)).ToList(), width);
        var parts = Items.Select((item, i) => item.Slot.Split(ctx, widths[i], first, next)).ToList();
        List<Piece> result = [];
        if (first < next - Eps && parts.Any(p => p[0] == Piece.Skip))
        {
            result.Add(Piece.Skip);
            parts = Items.Select((item, i) => item.Slot.Split(ctx, widths[i], next, next)).ToList();
        }

        for (int page = 0; page < parts.Select(p => p.Count).DefaultIfEmpty(1).Max(); page++)
        {
            int k = page;
            result.Add(new Piece(width, parts.Select(p => k < p.Count ? p[k].H : 0).DefaultIfEmpty(0).Max(), (c, box) =>
            {
                float x = box.Left;
                for (int i = 0; i < parts.Count; x += widths[i], i++)
                {
                    if (k < parts[i].Count)
                    {
                        parts[i][k].Paint?.Invoke(c, new SKRect(x, box.Top, x + widths[i], box.Bottom));
                    }
                }
            }));
        }

        return result;
    }
}

/// <summary>Cells left to right by the column widths, in rows as tall as their tallest cell; breaks between rows and repeats the header.</summary>
internal sealed class TableElement : Element
{
    public readonly List<(float Constant, float Relative)> Columns = [];
    public readonly List<TableCell> HeaderCells = [], Cells = [];

    public override List<Piece> Split(Ctx ctx, float width, float first, float next)
    {
        if (Columns.Count == 0)
        {
            return [Piece.Empty];
        }

        var widths = Widths(Columns, width);
        var head = Rows(ctx, HeaderCells, widths, next, true);
        var again = Rows(ctx, HeaderCells, widths, next, false);
        var body = Rows(ctx, Cells, widths, next, true);
        List<List<int>> pages = [[]];
        float y = head.Sum(r => r.H), room = first;
        bool moves = body.Count == 0 && y > first + Eps && first < next - Eps;
        for (int i = 0; i < body.Count && !moves; i++)
        {
            if (y + body[i].H > room + Eps && pages[^1].Count > 0)
            {
                pages.Add([]);
                (y, room) = (again.Sum(r => r.H), next);
            }

            moves = y + body[i].H > room + Eps && pages.Count == 1 && pages[0].Count == 0 && first < next - Eps;
            pages[^1].Add(i);
            y += body[i].H;
        }

        if (moves)
        {
            return Split(ctx, width, next, next).Prepend(Piece.Skip).ToList();
        }

        return pages.Select((rows, k) => Stack(width, (k == 0 ? head : again).Concat(rows.Select(i => body[i])).ToList())).ToList();
    }

    /// <summary>Places cells left to right, wrapping after the last column, and measures each row.</summary>
    private List<(float H, List<(Piece Part, float X, float W)> Cells)> Rows(Ctx ctx, List<TableCell> cells, float[] widths, float next, bool withOnce)
    {
        List<(float H, List<(Piece, float, float)> Cells)> rows = [];
        int column = Columns.Count;
        foreach (var cell in cells)
        {
            int span = Math.Clamp(cell.Span, 1, Columns.Count);
            if (column + span > Columns.Count)
            {
                rows.Add((0, []));
                column = 0;
            }

            float x = widths.Take(column).Sum(), w = widths.Skip(column).Take(span).Sum();
            column += span;
            if (withOnce || !IsOnce(cell))
            {
                var part = First(cell.Split(ctx, w, next, next));
                rows[^1] = (Math.Max(rows[^1].H, part.H), rows[^1].Cells);
                rows[^1].Cells.Add((part, x, w));
            }
        }

        return rows;
    }

    private static bool IsOnce(Slot slot) => slot.Child is Decorator d && (d is ShowOnceBox || IsOnce(d.Inner));

    private static Piece Stack(float width, List<(float H, List<(Piece Part, float X, float W)> Cells)> rows) =>
        new Piece(width, rows.Sum(r => r.H), (c, box) =>
        {
            float y = box.Top;
            foreach (var (h, cells) in rows)
            {
                foreach (var (part, x, w) in cells)
                {
                    part.Paint?.Invoke(c, new SKRect(box.Left + x, y, box.Left + x + w, y + h));
                }

                y += h;
            }
        });
}
