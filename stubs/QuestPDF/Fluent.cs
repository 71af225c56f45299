// Stand-in for QuestPDF's fluent API: the descriptors and extension methods PdfExporter calls.
using QuestPDF.Infrastructure;
using QuestPDF.Layout;

namespace QuestPDF.Fluent;

public sealed class Document
{
    private readonly List<PageDescriptor> _pages = [];

    private Document()
    {
    }

    public static Document Create(Action<IDocumentContainer> handler)
    {
        var document = new Document();
        handler(new DocumentContainer(document._pages));
        return document;
    }

    /// <summary>
    /// This renders without reading QuestPDF.Settings.License, whereas QuestPDF throws when no
    /// license type has been set before a document is generated.
    /// </summary>
    public void GeneratePdf(Stream destination) => Renderer.Render(_pages, destination);

    private sealed class DocumentContainer(List<PageDescriptor> pages) : IDocumentContainer
    {
        public void Page(Action<PageDescriptor> handler)
        {
            var page = new PageDescriptor();
            handler(page);
            pages.Add(page);
        }
    }
}

public sealed class PageDescriptor
{
    internal PageSize PageSize { get; private set; } = QuestPDF.Helpers.PageSizes.A4;
    internal float PageMargin { get; private set; }
    internal TextStyle Style { get; private set; } = TextStyle.Default;
    internal Slot HeaderSlot { get; } = new();
    internal Slot ContentSlot { get; } = new();
    internal Slot FooterSlot { get; } = new();

    public void Size(PageSize size) => PageSize = size;

    public void Margin(float value) => PageMargin = value;

    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => Style = handler(new TextStyle()).Over(TextStyle.Default);

    public IContainer Header() => HeaderSlot;

    public IContainer Content() => ContentSlot;

    public IContainer Footer() => FooterSlot;
}

public sealed class ColumnDescriptor
{
    internal ColumnElement Element { get; } = new();

    public void Spacing(float value) => Element.Spacing = value;

    public IContainer Item()
    {
        var slot = new Slot();
        Element.Items.Add(slot);
        return slot;
    }
}

public sealed class RowDescriptor
{
    internal RowElement Element { get; } = new();

    public void Spacing(float value) => Element.Spacing = value;

    public IContainer RelativeItem(float size = 1) => Add(size, relative: true);

    public IContainer ConstantItem(float size) => Add(size, relative: false);

    private Slot Add(float size, bool relative)
    {
        var slot = new Slot();
        Element.Items.Add((slot, size, relative));
        return slot;
    }
}

public sealed class TableColumnsDefinitionDescriptor
{
    internal List<(float Size, bool Relative)> Columns { get; } = [];

    public void RelativeColumn(float size = 1) => Columns.Add((size, true));

    public void ConstantColumn(float size) => Columns.Add((size, false));
}

public sealed class TableCellDescriptor
{
    internal List<Slot> Cells { get; } = [];

    public IContainer Cell()
    {
        var slot = new Slot();
        Cells.Add(slot);
        return slot;
    }
}

public sealed class TableDescriptor
{
    internal TableElement Element { get; } = new();

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler)
    {
        var columns = new TableColumnsDefinitionDescriptor();
        handler(columns);
        Element.Columns.AddRange(columns.Columns);
    }

    public void Header(Action<TableCellDescriptor> handler)
    {
        var header = new TableCellDescriptor();
        handler(header);
        Element.HeaderCells.AddRange(header.Cells);
    }

    /// <summary>
    /// Cells here fill rows strictly left to right by column count, with no row or column spans.
    /// QuestPDF's cells can span several rows or columns and be placed at a given position.
    /// </summary>
    public IContainer Cell()
    {
        var slot = new Slot();
        Element.Cells.Add(slot);
        return slot;
    }
}

public sealed class TextDescriptor
{
    internal TextElement Element { get; } = new();

    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => Element.Style = handler(Element.Style);

    public TextSpanDescriptor Span(string? text) => Add(new TextSpan(text ?? string.Empty));

    public TextSpanDescriptor CurrentPageNumber() => Add(new TextSpan(string.Empty, TextSpanKind.PageNumber));

    public TextSpanDescriptor TotalPages() => Add(new TextSpan(string.Empty, TextSpanKind.TotalPages));

    private TextSpanDescriptor Add(TextSpan span)
    {
        Element.Spans.Add(span);
        return new TextSpanDescriptor(span);
    }
}

/// <summary>Styles one run of text.</summary>
public sealed class TextSpanDescriptor
{
    private readonly TextSpan _span;

    internal TextSpanDescriptor(TextSpan span) => _span = span;

    public TextSpanDescriptor FontSize(float value) => Set(_span.Style.FontSize(value));
    public TextSpanDescriptor FontColor(string color) => Set(_span.Style.FontColor(color));
    public TextSpanDescriptor Bold() => Set(_span.Style.Bold());
    public TextSpanDescriptor SemiBold() => Set(_span.Style.SemiBold());
    public TextSpanDescriptor Italic(bool value = true) => Set(_span.Style.Italic(value));

    private TextSpanDescriptor Set(TextStyle style)
    {
        _span.Style = style;
        return this;
    }
}

public static class TextStyleExtensions
{
    public static TextStyle FontSize(this TextStyle style, float value) => style with { Size = value };
    public static TextStyle FontColor(this TextStyle style, string color) => style with { Color = color };
    public static TextStyle Bold(this TextStyle style) => style with { IsBold = true };
    // Drawn bold: the stand-in tells no semi-bold weight apart.
    public static TextStyle SemiBold(this TextStyle style) => style with { IsBold = true };
    public static TextStyle Italic(this TextStyle style, bool value = true) => style with { IsItalic = value };
}

public static class ContainerExtensions
{
    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

    public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
    {
        var column = new ColumnDescriptor();
        handler(column);
        Place(container, column.Element);
    }

    public static void Row(this IContainer container, Action<RowDescriptor> handler)
    {
        var row = new RowDescriptor();
        handler(row);
        Place(container, row.Element);
    }

    public static void Table(this IContainer container, Action<TableDescriptor> handler)
    {
        var table = new TableDescriptor();
        handler(table);
        Place(container, table.Element);
    }

    public static void Text(this IContainer container, Action<TextDescriptor> handler)
    {
        var text = new TextDescriptor();
        handler(text);
        Place(container, text.Element);
    }

    public static TextSpanDescriptor Text(this IContainer container, string? text)
    {
        var descriptor = new TextDescriptor();
        var span = descriptor.Span(text);
        Place(container, descriptor.Element);
        return span;
    }

    public static IContainer Padding(this IContainer container, float value) => Wrap(container, new PaddingElement(value, value, value, value));
    public static IContainer PaddingVertical(this IContainer container, float value) => Wrap(container, new PaddingElement(0, value, 0, value));
    public static IContainer PaddingHorizontal(this IContainer container, float value) => Wrap(container, new PaddingElement(value, 0, value, 0));
    public static IContainer PaddingTop(this IContainer container, float value) => Wrap(container, new PaddingElement(0, value, 0, 0));
    public static IContainer PaddingBottom(this IContainer container, float value) => Wrap(container, new PaddingElement(0, 0, 0, value));

    public static IContainer Border(this IContainer container, float value) => Wrap(container, new BorderElement(value, value, value, value));
    public static IContainer BorderTop(this IContainer container, float value) => Wrap(container, new BorderElement(0, value, 0, 0));
    public static IContainer BorderBottom(this IContainer container, float value) => Wrap(container, new BorderElement(0, 0, 0, value));

    /// <summary>Colours the border just placed around this slot.</summary>
    public static IContainer BorderColor(this IContainer container, string color)
    {
        if (((Slot)container).Parent is BorderElement border)
        {
            border.Color = color;
        }

        return container;
    }

    public static IContainer Background(this IContainer container, string color) => Wrap(container, new BackgroundElement(color));
    public static IContainer AlignRight(this IContainer container) => Wrap(container, new AlignRightElement());
    public static IContainer Width(this IContainer container, float value) => Wrap(container, new WidthElement(value));

    public static IContainer DefaultTextStyle(this IContainer container, Func<TextStyle, TextStyle> handler) =>
        Wrap(container, new StyleElement(handler(new TextStyle())));

    /// <summary>
    /// A second element placed into the same slot silently replaces the first here, while QuestPDF
    /// throws when a single-child container is given another child.
    /// </summary>
    private static void Place(IContainer container, Element element) => ((Slot)container).Child = element;

    private static Slot Wrap(IContainer container, Wrapper wrapper)
    {
        Place(container, wrapper);
        return wrapper.Inner;
    }
}
