// Stand-in for QuestPDF (not served by any registry here): the fluent API that builds the element tree, written from this project's call sites.
using QuestPDF.Drawing;
using QuestPDF.Elements.Table;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>A document composed by a callback.</summary>
public sealed class Document : IDocument
{
    private readonly Action<IDocumentContainer> compose;

    private Document(Action<IDocumentContainer> compose) => this.compose = compose;

    public static Document Create(Action<IDocumentContainer> handler) => new Document(handler);

    public void Compose(IDocumentContainer container) => compose(container);
}

public static class GenerateExtensions
{
    public static void GeneratePdf(this IDocument document, Stream stream) => Renderer.Render(document, stream);

    public static void GeneratePdf(this IDocument document, string filePath)
    {
        File.WriteAllBytes(filePath, document.GeneratePdf());
    }

    public static byte[] GeneratePdf(this IDocument document)
    {
        using var memory = new MemoryStream();
        Renderer.Render(document, memory);
        return memory.ToArray();
    }
}

/// <summary>One page definition; its content flows onto as many pages as it needs.</summary>
public sealed class PageDescriptor
{
    internal float Width = 595.4f, Height = 842f, MarginSize;
    internal Color? Color;
    internal TextStyle Style = TextStyle.Default;
    internal readonly Slot HeaderSlot = new(), ContentSlot = new(), FooterSlot = new();

    public void Size(PageSize size) => (Width, Height) = (size.Width, size.Height);

    public void Size(decimal width, decimal height, Unit unit) => (Width, Height) = (((float)width).ToPoints(unit), ((float)height).ToPoints(unit));

    public void Margin(float value, Unit unit = Unit.Point) => MarginSize = value.ToPoints(unit);

    public void PageColor(Color color) => Color = color;

    public void DefaultTextStyle(TextStyle style) => Style = style;

    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => Style = handler(TextStyle.Default);

    public IContainer Header() => HeaderSlot;

    public IContainer Content() => ContentSlot;

    public IContainer Footer() => FooterSlot;
}

public sealed class ColumnDescriptor
{
    private readonly ColumnElement column;

    internal ColumnDescriptor(ColumnElement column) => this.column = column;

    public IContainer Item()
    {
        var slot = new Slot();
        column.Items.Add(slot);
        return slot;
    }
}

public sealed class RowDescriptor
{
    private readonly RowElement row;

    internal RowDescriptor(RowElement row) => this.row = row;

    public IContainer RelativeItem(float size = 1) => Add(0, size);

    public IContainer ConstantItem(float size, Unit unit = Unit.Point) => Add(size.ToPoints(unit), 0);

    private IContainer Add(float constant, float relative)
    {
        var slot = new Slot();
        row.Items.Add((slot, constant, relative));
        return slot;
    }
}

public sealed class TableColumnsDefinitionDescriptor
{
    private readonly TableElement table;

    internal TableColumnsDefinitionDescriptor(TableElement table) => this.table = table;

    public void ConstantColumn(float width, Unit unit = Unit.Point) => table.Columns.Add((width.ToPoints(unit), 0));

    public void RelativeColumn(float size = 1) => table.Columns.Add((0, size));
}

/// <summary>Adds cells to the table header.</summary>
public sealed class TableCellDescriptor
{
    private readonly List<TableCell> cells;

    internal TableCellDescriptor(List<TableCell> cells) => this.cells = cells;

    public ITableCellContainer Cell()
    {
        var cell = new TableCell();
        cells.Add(cell);
        return cell;
    }
}

public sealed class TableDescriptor
{
    private readonly TableElement table;

    internal TableDescriptor(TableElement table) => this.table = table;

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new TableColumnsDefinitionDescriptor(table));

    public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(table.HeaderCells));

    public ITableCellContainer Cell() => new TableCellDescriptor(table.Cells).Cell();
}

/// <summary>Styles one span of text.</summary>
public sealed class TextSpanDescriptor
{
    private readonly Span span;

    internal TextSpanDescriptor(Span span) => this.span = span;

    public TextSpanDescriptor FontSize(float size) => Style(s => s.Size = size);

    public TextSpanDescriptor FontColor(Color color) => Style(s => s.Color = color);

    public TextSpanDescriptor Bold() => Style(s => s.Weight = 700);

    public TextSpanDescriptor SemiBold() => Style(s => s.Weight = 600);

    private TextSpanDescriptor Style(Action<TextStyle> change)
    {
        span.Style = span.Style.With(change);
        return this;
    }
}

/// <summary>Builds a paragraph from spans and page counters.</summary>
public sealed class TextDescriptor
{
    private readonly TextElement text;

    internal TextDescriptor(TextElement text) => this.text = text;

    public TextSpanDescriptor Span(string? text) => Add(new Span { Text = text });

    public TextSpanDescriptor CurrentPageNumber() => Add(new Span { Counter = c => c.Page });

    public TextSpanDescriptor TotalPages() => Add(new Span { Counter = c => c.Total });

    private TextSpanDescriptor Add(Span span)
    {
        text.Spans.Add(span);
        return new TextSpanDescriptor(span);
    }
}

public sealed class LineDescriptor
{
    private readonly LineElement line;

    internal LineDescriptor(LineElement line) => this.line = line;

    public LineDescriptor LineColor(Color color)
    {
        line.Color = color.Sk;
        return this;
    }
}

public static class ContainerExtensions
{
    public static void Column(this IContainer container, Action<ColumnDescriptor> handler) => handler(new ColumnDescriptor(Put(container, new ColumnElement())));

    public static void Row(this IContainer container, Action<RowDescriptor> handler) => handler(new RowDescriptor(Put(container, new RowElement())));

    public static void Table(this IContainer container, Action<TableDescriptor> handler) => handler(new TableDescriptor(Put(container, new TableElement())));

    public static TextSpanDescriptor Text(this IContainer container, string? text) => new TextDescriptor(Put(container, new TextElement())).Span(text);

    public static void Text(this IContainer container, Action<TextDescriptor> handler) => handler(new TextDescriptor(Put(container, new TextElement())));

    public static void Image(this IContainer container, byte[] imageData, ImageScaling scaling = ImageScaling.FitWidth) => Put(container, new ImageElement(imageData, scaling));

    public static LineDescriptor LineHorizontal(this IContainer container, float thickness, Unit unit = Unit.Point) => new LineDescriptor(Put(container, new LineElement(thickness.ToPoints(unit))));

    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

    public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

    public static IContainer Padding(this IContainer container, float value, Unit unit = Unit.Point) => Pad(container, 1, 1, 1, 1, value.ToPoints(unit));

    public static IContainer PaddingVertical(this IContainer container, float value, Unit unit = Unit.Point) => Pad(container, 0, 1, 0, 1, value.ToPoints(unit));

    public static IContainer PaddingTop(this IContainer container, float value, Unit unit = Unit.Point) => Pad(container, 0, 1, 0, 0, value.ToPoints(unit));

    public static IContainer PaddingBottom(this IContainer container, float value, Unit unit = Unit.Point) => Pad(container, 0, 0, 0, 1, value.ToPoints(unit));

    public static IContainer PaddingLeft(this IContainer container, float value, Unit unit = Unit.Point) => Pad(container, 1, 0, 0, 0, value.ToPoints(unit));

    public static IContainer AlignLeft(this IContainer container) => new AlignBox(Slot.Of(container), 0, null).Inner;

    public static IContainer AlignCenter(this IContainer container) => new AlignBox(Slot.Of(container), 0.5f, null).Inner;

    public static IContainer AlignMiddle(this IContainer container) => new AlignBox(Slot.Of(container), null, 0.5f).Inner;

    public static IContainer AlignBottom(this IContainer container) => new AlignBox(Slot.Of(container), null, 1).Inner;

    public static IContainer Width(this IContainer container, float value, Unit unit = Unit.Point) => new SizeBox(Slot.Of(container), value.ToPoints(unit), null).Inner;

    public static IContainer Height(this IContainer container, float value, Unit unit = Unit.Point) => new SizeBox(Slot.Of(container), null, value.ToPoints(unit)).Inner;

    public static IContainer Background(this IContainer container, Color color) => new BackgroundBox(Slot.Of(container), color.Sk).Inner;

    public static IContainer Border(this IContainer container, float value, Unit unit = Unit.Point) => BorderBox.For(container).Widen(1, 1, 1, 1, value.ToPoints(unit));

    public static IContainer BorderLeft(this IContainer container, float value, Unit unit = Unit.Point) => BorderBox.For(container).Widen(1, 0, 0, 0, value.ToPoints(unit));

    public static IContainer BorderTop(this IContainer container, float value, Unit unit = Unit.Point) => BorderBox.For(container).Widen(0, 1, 0, 0, value.ToPoints(unit));

    public static IContainer BorderBottom(this IContainer container, float value, Unit unit = Unit.Point) => BorderBox.For(container).Widen(0, 0, 0, 1, value.ToPoints(unit));

    /// <summary>Colours the border set just before (or just after) this call.</summary>
    public static IContainer BorderColor(this IContainer container, Color color) => BorderBox.For(container).Widen(0, 0, 0, 0, 0, color.Sk);

    /// <summary>In a table header: the cell is drawn on the table's first page only.</summary>
    public static IContainer ShowOnce(this IContainer container) => new ShowOnceBox(Slot.Of(container)).Inner;

    /// <summary>Widens the table cell that holds this container, directly or through decorators.</summary>
    public static IContainer ColumnSpan(this IContainer container, uint columns)
    {
        // If no enclosing table cell is found, the container comes back with no span set and no
        // error. QuestPDF offers ColumnSpan only on a table cell container, so there it cannot be
        // applied anywhere else.
        for (var slot = Slot.Of(container); slot != null; slot = slot.Parent)
        {
            if (slot is TableCell cell)
            {
                cell.Span = (int)columns;
                break;
            }
        }

        return container;
    }

    private static IContainer Pad(IContainer container, float left, float top, float right, float bottom, float value) =>
        new PaddingBox(Slot.Of(container), left * value, top * value, right * value, bottom * value).Inner;

    private static T Put<T>(IContainer container, T element) where T : Element => (T)(Slot.Of(container).Child = element);
}
