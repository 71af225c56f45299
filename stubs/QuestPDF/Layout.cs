// Stand-in for QuestPDF's layout engine: measures the element tree, breaks content into pages
// between column items and table rows, and draws it with PdfSharpCore.
using System.Globalization;
using PdfSharpCore.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Layout;

/// <summary>What measuring and drawing share: the graphics surface and the page being drawn.</summary>
internal sealed class Context(XGraphics graphics)
{
    private readonly Dictionary<(float, bool, bool), XFont> _fonts = [];

    public XGraphics Graphics { get; set; } = graphics;
    public int PageNumber { get; set; } = 1;
    public int TotalPages { get; set; } = 1;

    public XFont Font(TextStyle style)
    {
        var key = (style.Size ?? 12, style.IsBold ?? false, style.IsItalic ?? false);
        if (!_fonts.TryGetValue(key, out var font))
        {
            var fontStyle = (key.Item2 ? XFontStyle.Bold : XFontStyle.Regular) | (key.Item3 ? XFontStyle.Italic : XFontStyle.Regular);
            font = _fonts[key] = new XFont(FontResolver.Family, key.Item1, fontStyle);
        }

        return font;
    }

    /// <summary>
    /// Only the last six hex digits are read, as red, green and blue, so the alpha part of an
    /// eight-digit colour is dropped and the fill is opaque. QuestPDF honours alpha and also
    /// expands short forms.
    /// </summary>
    public static XColor Color(string? hex)
    {
        var value = (hex ?? "#000000").TrimStart('#');
        var rgb = int.Parse(value.Length > 6 ? value[^6..] : value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        return XColor.FromArgb((rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
    }
}

/// <summary>A piece of content that stays whole on one page.</summary>
internal sealed record Block(float Height, Action<Context, float, float>? Draw, Block? Header = null)
{
    public static Block Gap(float height) => new(height, null);

    public Block Shift(float dx) => Draw is null ? this : this with { Draw = (c, x, y) => Draw(c, x + dx, y) };
}

internal abstract class Element
{
    public abstract float Height(Context c, float width, TextStyle style);

    /// <summary>The width the content needs, at most <paramref name="width"/>.</summary>
    public virtual float NaturalWidth(Context c, float width, TextStyle style) => width;

    public abstract void Draw(Context c, float x, float y, float width, float height, TextStyle style);

    /// <summary>The pieces a page may break between; an element that cannot break is one piece.</summary>
    public virtual IEnumerable<Block> Blocks(Context c, float width, TextStyle style)
    {
        // Text, rows and every element without its own Blocks are kept whole on one page here. In
        // QuestPDF, text and rows can continue onto the next page.
        var height = Height(c, width, style);
        yield return new Block(height, (context, x, y) => Draw(context, x, y, width, height, style));
    }
}

/// <summary>Where one element goes; empty until something is placed into it.</summary>
internal sealed class Slot : Element, IContainer
{
    public Element? Child { get; set; }
    public Wrapper? Parent { get; init; }

    public override float Height(Context c, float width, TextStyle style) => Child?.Height(c, width, style) ?? 0;
    public override float NaturalWidth(Context c, float width, TextStyle style) => Child?.NaturalWidth(c, width, style) ?? 0;
    public override void Draw(Context c, float x, float y, float width, float height, TextStyle style) => Child?.Draw(c, x, y, width, height, style);
    public override IEnumerable<Block> Blocks(Context c, float width, TextStyle style) => Child?.Blocks(c, width, style) ?? [];
}

/// <summary>An element around the one slot inside it.</summary>
internal abstract class Wrapper : Element
{
    protected Wrapper() => Inner = new Slot { Parent = this };

    public Slot Inner { get; }

    public override float Height(Context c, float width, TextStyle style) => Inner.Height(c, width, style);
    public override float NaturalWidth(Context c, float width, TextStyle style) => Inner.NaturalWidth(c, width, style);
    public override void Draw(Context c, float x, float y, float width, float height, TextStyle style) => Inner.Draw(c, x, y, width, height, style);
}

internal class PaddingElement(float left, float top, float right, float bottom) : Wrapper
{
    protected float Left { get; } = left;
    protected float Top { get; } = top;
    protected float Right { get; } = right;
    protected float Bottom { get; } = bottom;

    public override float Height(Context c, float width, TextStyle style) => Top + Bottom + Inner.Height(c, width - Left - Right, style);

    public override float NaturalWidth(Context c, float width, TextStyle style) =>
        Math.Min(width, Inner.NaturalWidth(c, width - Left - Right, style) + Left + Right);

    public override void Draw(Context c, float x, float y, float width, float height, TextStyle style)
    {
        DrawFrame(c, x, y, width, height);
        Inner.Draw(c, x + Left, y + Top, width - Left - Right, height - Top - Bottom, style);
    }

    protected virtual void DrawFrame(Context c, float x, float y, float width, float height)
    {
    }

    public override IEnumerable<Block> Blocks(Context c, float width, TextStyle style)
    {
        // A bordered element is one unbreakable block here, while QuestPDF lets bordered content
        // continue onto the following page.
        if (this is BorderElement)
        {
            return base.Blocks(c, width, style);
        }

        // Padding alone does not hold its content together, so a column inside it can still break.
        return Inner.Blocks(c, width - Left - Right, style).Select(block => block.Shift(Left))
            .Prepend(Block.Gap(Top)).Append(Block.Gap(Bottom));
    }
}

internal sealed class BorderElement(float left, float top, float right, float bottom) : PaddingElement(left, top, right, bottom)
{
    public string Color { get; set; } = "#000000";

    protected override void DrawFrame(Context c, float x, float y, float width, float height)
    {
        var brush = new XSolidBrush(Context.Color(Color));
        if (Top > 0) c.Graphics.DrawRectangle(brush, x, y, width, Top);
        if (Bottom > 0) c.Graphics.DrawRectangle(brush, x, y + height - Bottom, width, Bottom);
        if (Left > 0) c.Graphics.DrawRectangle(brush, x, y, Left, height);
        if (Right > 0) c.Graphics.DrawRectangle(brush, x + width - Right, y, Right, height);
    }
}

internal sealed class BackgroundElement(string color) : Wrapper
{
    public override void Draw(Context c, float x, float y, float width, float height, TextStyle style)
    {
        c.Graphics.DrawRectangle(new XSolidBrush(Context.Color(color)), x, y, width, height);
        Inner.Draw(c, x, y, width, height, style);
    }
}

internal sealed class AlignRightElement : Wrapper
{
    public override float Height(Context c, float width, TextStyle style) => Inner.Height(c, Inner.NaturalWidth(c, width, style), style);

    public override void Draw(Context c, float x, float y, float width, float height, TextStyle style)
    {
        var natural = Inner.NaturalWidth(c, width, style);
        Inner.Draw(c, x + width - natural, y, natural, height, style);
    }
}

internal sealed class WidthElement(float value) : Wrapper
{
    public override float Height(Context c, float width, TextStyle style) => Inner.Height(c, Math.Min(value, width), style);
    public override float NaturalWidth(Context c, float width, TextStyle style) => Math.Min(value, width);
    public override void Draw(Context c, float x, float y, float width, float height, TextStyle style) =>
        Inner.Draw(c, x, y, Math.Min(value, width), height, style);
}

internal sealed class StyleElement(TextStyle value) : Wrapper
{
    public override float Height(Context c, float width, TextStyle style) => Inner.Height(c, width, value.Over(style));
    public override float NaturalWidth(Context c, float width, TextStyle style) => Inner.NaturalWidth(c, width, value.Over(style));
    public override void Draw(Context c, float x, float y, float width, float height, TextStyle style) =>
        Inner.Draw(c, x, y, width, height, value.Over(style));
    public override IEnumerable<Block> Blocks(Context c, float width, TextStyle style) => Inner.Blocks(c, width, value.Over(style));
}

internal sealed class ColumnElement : Element
{
    public List<Slot> Items { get; } = [];
    public float Spacing { get; set; }

    public override float Height(Context c, float width, TextStyle style) =>
        Items.Sum(item => item.Height(c, width, style)) + Spacing * Math.Max(0, Items.Count - 1);

    public override float NaturalWidth(Context c, float width, TextStyle style) =>
        Items.Count == 0 ? 0 : Items.Max(item => item.NaturalWidth(c, width, style));

    public override void Draw(Context c, float x, float y, float width, float height, TextStyle style)
    {
        foreach (var item in Items)
        {
            var itemHeight = item.Height(c, width, style);
            item.Draw(c, x, y, width, itemHeight, style);
            y += itemHeight + Spacing;
        }
    }

    public override IEnumerable<Block> Blocks(Context c, float width, TextStyle style) =>
        Items.SelectMany((item, index) => index == 0
            ? item.Blocks(c, width, style)
            : item.Blocks(c, width, style).Prepend(Block.Gap(Spacing)));
}

internal static class Widths
{
    /// <summary>Constant sizes as given; relative ones share what is left, in proportion.</summary>
    public static float[] Share(IReadOnlyList<(float Size, bool Relative)> parts, float width, float spacing)
    {
        var free = width - spacing * Math.Max(0, parts.Count - 1) - parts.Where(p => !p.Relative).Sum(p => p.Size);
        var relativeTotal = parts.Where(p => p.Relative).Sum(p => p.Size);
        return [.. parts.Select(p => p.Relative ? Math.Max(0, free) * p.Size / relativeTotal : p.Size)];
    }
}

internal sealed class RowElement : Element
{
    public List<(Slot Slot, float Size, bool Relative)> Items { get; } = [];
    public float Spacing { get; set; }

    private float[] Sizes(float width) => Widths.Share([.. Items.Select(i => (i.Size, i.Relative))], width, Spacing);

    public override float Height(Context c, float width, TextStyle style)
    {
        var sizes = Sizes(width);
        return Items.Count == 0 ? 0 : Items.Select((item, i) => item.Slot.Height(c, sizes[i], style)).Max();
    }

    public override void Draw(Context c, float x, float y, float width, float height, TextStyle style)
    {
        var sizes = Sizes(width);
        for (var i = 0; i < Items.Count; i++)
        {
            Items[i].Slot.Draw(c, x, y, sizes[i], height, style);
            x += sizes[i] + Spacing;
        }
    }
}

internal sealed class TableElement : Element
{
    public List<(float Size, bool Relative)> Columns { get; } = [];
    public List<Slot> HeaderCells { get; } = [];
    public List<Slot> Cells { get; } = [];

    private IEnumerable<Slot[]> Rows(List<Slot> cells) => cells.Chunk(Math.Max(1, Columns.Count));

    private Block RowBlock(Context c, Slot[] row, float[] sizes, TextStyle style, Block? header)
    {
        var height = row.Select((cell, i) => cell.Height(c, sizes[i], style)).DefaultIfEmpty(0).Max();
        return new Block(height, (context, x, y) =>
        {
            for (var i = 0; i < row.Length; i++)
            {
                row[i].Draw(context, x, y, sizes[i], height, style);
                x += sizes[i];
            }
        }, header);
    }

    public override IEnumerable<Block> Blocks(Context c, float width, TextStyle style)
    {
        var sizes = Widths.Share(Columns, width, 0);
        var headerRows = Rows(HeaderCells).Select(row => RowBlock(c, row, sizes, style, null)).ToList();
        // The header rows travel as one block, drawn again at the top of each page the table runs onto.
        Block? header = headerRows.Count == 0 ? null : new Block(headerRows.Sum(b => b.Height), (context, x, y) =>
        {
            foreach (var row in headerRows)
            {
                row.Draw!(context, x, y);
                y += row.Height;
            }
        });

        var body = Rows(Cells).Select(row => RowBlock(c, row, sizes, style, header));
        return header is null ? body : body.Prepend(header);
    }

    public override float Height(Context c, float width, TextStyle style) => Blocks(c, width, style).Sum(b => b.Height);

    public override void Draw(Context c, float x, float y, float width, float height, TextStyle style)
    {
        foreach (var block in Blocks(c, width, style))
        {
            block.Draw?.Invoke(c, x, y);
            y += block.Height;
        }
    }
}

internal enum TextSpanKind
{
    Plain,
    PageNumber,
    TotalPages,
}

internal sealed class TextSpan(string text, TextSpanKind kind = TextSpanKind.Plain)
{
    public TextStyle Style { get; set; } = new();

    public string TextOn(Context c) => kind switch
    {
        TextSpanKind.PageNumber => c.PageNumber.ToString(CultureInfo.InvariantCulture),
        TextSpanKind.TotalPages => c.TotalPages.ToString(CultureInfo.InvariantCulture),
        _ => text,
    };
}

/// <summary>Runs of text, wrapped at spaces and at line breaks.</summary>
internal sealed class TextElement : Element
{
    private const float LineSpacing = 1.2f;

    public List<TextSpan> Spans { get; } = [];
    public TextStyle Style { get; set; } = new();

    private sealed record Word(string Text, XFont Font, string? Color, double Width);

    private List<(List<(Word Word, double X)> Words, float Height, double Width)> Lines(Context c, float width, TextStyle inherited)
    {
        var lines = new List<(List<(Word, double)>, float, double)>();
        var current = new List<(Word Word, double X)>();
        double x = 0;
        float lineHeight = 0;

        void Break(float fallbackHeight)
        {
            lines.Add((current, lineHeight > 0 ? lineHeight : fallbackHeight, x));
            current = [];
            x = 0;
            lineHeight = 0;
        }

        float size = 0;
        foreach (var span in Spans)
        {
            var style = span.Style.Over(Style.Over(inherited));
            var font = c.Font(style);
            size = (style.Size ?? 12) * LineSpacing;
            var paragraphs = span.TextOn(c).ReplaceLineEndings("\n").Split('\n');
            for (var p = 0; p < paragraphs.Length; p++)
            {
                if (p > 0)
                {
                    Break(size);
                }

                // Each piece keeps the space after it, so words join as they were written.
                foreach (var piece in SplitKeepingSpaces(paragraphs[p]))
                {
                    var pieceWidth = c.Graphics.MeasureString(piece, font).Width;
                    if (x > 0 && x + c.Graphics.MeasureString(piece.TrimEnd(), font).Width > width)
                    {
                        Break(size);
                    }

                    current.Add((new Word(piece, font, style.Color, pieceWidth), x));
                    x += pieceWidth;
                    lineHeight = Math.Max(lineHeight, size);
                }

                lineHeight = Math.Max(lineHeight, size);
            }
        }

        if (current.Count > 0 || lineHeight > 0)
        {
            Break(size);
        }

        return lines;
    }

    private static IEnumerable<string> SplitKeepingSpaces(string text)
    {
        var start = 0;
        for (var i = 0; i < text.Length; i++)
        {
            if (text[i] == ' ')
            {
                yield return text[start..(i + 1)];
                start = i + 1;
            }
        }

        if (start < text.Length)
        {
            yield return text[start..];
        }
    }

    public override float Height(Context c, float width, TextStyle style) => Lines(c, width, style).Sum(line => line.Height);

    public override float NaturalWidth(Context c, float width, TextStyle style) =>
        (float)Math.Min(width, Lines(c, width, style).Select(line => line.Width).DefaultIfEmpty(0).Max() + 0.5);

    public override void Draw(Context c, float x, float y, float width, float height, TextStyle style)
    {
        foreach (var (words, lineHeight, _) in Lines(c, width, style))
        {
            foreach (var (word, offset) in words)
            {
                c.Graphics.DrawString(word.Text, word.Font, new XSolidBrush(Context.Color(word.Color)),
                    x + offset, y + lineHeight - word.Font.Size * LineSpacing, XStringFormats.TopLeft);
            }

            y += lineHeight;
        }
    }
}
