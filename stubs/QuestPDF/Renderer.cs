// Stand-in for QuestPDF's document generation: pages laid out by Layout.cs, written by PdfSharpCore.
using PdfSharpCore.Drawing;
using PdfSharpCore.Fonts;
using PdfSharpCore.Pdf;
using QuestPDF.Drawing;
using QuestPDF.Fluent;

namespace QuestPDF.Layout;

internal static class Renderer
{
    private static readonly Lock Gate = new();

    // PdfSharpCore comes with a resolver of its own, so this one is put in place before any font is made.
    static Renderer() => GlobalFontSettings.FontResolver = new FontResolver();

    public static void Render(IReadOnlyList<PageDescriptor> descriptors, Stream destination)
    {
        lock (Gate)
        {
            var context = new Context(XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards));
            var laidOut = descriptors.Select(page => (Page: page, Sheets: Paginate(context, page))).ToList();
            context.TotalPages = laidOut.Sum(page => page.Sheets.Count);

            using var document = new PdfDocument();
            foreach (var (page, sheets) in laidOut)
            {
                var width = page.PageSize.Width - 2 * page.PageMargin;
                foreach (var sheet in sheets)
                {
                    var pdfPage = document.AddPage();
                    pdfPage.Width = XUnit.FromPoint(page.PageSize.Width);
                    pdfPage.Height = XUnit.FromPoint(page.PageSize.Height);
                    using var graphics = XGraphics.FromPdfPage(pdfPage);
                    context.Graphics = graphics;

                    var headerHeight = page.HeaderSlot.Height(context, width, page.Style);
                    var footerHeight = page.FooterSlot.Height(context, width, page.Style);
                    page.HeaderSlot.Draw(context, page.PageMargin, page.PageMargin, width, headerHeight, page.Style);
                    foreach (var (block, top) in sheet)
                    {
                        block.Draw?.Invoke(context, page.PageMargin, page.PageMargin + headerHeight + top);
                    }

                    page.FooterSlot.Draw(context, page.PageMargin, page.PageSize.Height - page.PageMargin - footerHeight, width, footerHeight, page.Style);
                    context.PageNumber++;
                }
            }

            document.Save(destination, closeStream: false);
        }
    }

    /// <summary>Fills pages with the content's blocks; a table's header starts every page it runs onto.</summary>
    private static List<List<(Block Block, float Top)>> Paginate(Context context, PageDescriptor page)
    {
        var width = page.PageSize.Width - 2 * page.PageMargin;
        var available = page.PageSize.Height - 2 * page.PageMargin
            - page.HeaderSlot.Height(context, width, page.Style) - page.FooterSlot.Height(context, width, page.Style);

        var sheets = new List<List<(Block, float)>> { new() };
        float y = 0;
        foreach (var block in page.ContentSlot.Blocks(context, width, page.Style))
        {
            // A block taller than the space on a page is never split: it goes to the top of a new
            // page, or stays on an empty one, and runs on past the footer. QuestPDF would instead
            // throw a layout exception for content that can never fit.
            if (y + block.Height > available && sheets[^1].Count > 0)
            {
                sheets.Add([]);
                y = 0;
                if (block.Header is { } header)
                {
                    sheets[^1].Add((header, 0));
                    y = header.Height;
                }
            }

            // A gap that would open a page after a break is dropped.
            if (block.Draw is null && sheets.Count > 1 && sheets[^1].Count == 0)
            {
                continue;
            }

            sheets[^1].Add((block, y));
            y += block.Height;
        }

        return sheets;
    }
}

/// <summary>
/// One sans-serif family: fonts the program registered, else Lato (QuestPDF's own default family,
/// from Debian's fonts-lato), else the system's DejaVu, Liberation or Arial.
/// </summary>
internal sealed class FontResolver : IFontResolver
{
    public const string Family = "SyviNia Sans";

    private static readonly Dictionary<string, string[]> Candidates = new()
    {
        ["regular"] = ["/usr/share/fonts/truetype/lato/Lato-Regular.ttf", "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", "/usr/share/fonts/truetype/liberation/LiberationSans-Regular.ttf", @"C:\Windows\Fonts\arial.ttf"],
        ["bold"] = ["/usr/share/fonts/truetype/lato/Lato-Bold.ttf", "/usr/share/fonts/truetype/dejavu/DejaVuSans-Bold.ttf", "/usr/share/fonts/truetype/liberation/LiberationSans-Bold.ttf", @"C:\Windows\Fonts\arialbd.ttf"],
        ["italic"] = ["/usr/share/fonts/truetype/lato/Lato-Italic.ttf", "/usr/share/fonts/truetype/dejavu/DejaVuSans-Oblique.ttf", "/usr/share/fonts/truetype/liberation/LiberationSans-Italic.ttf", @"C:\Windows\Fonts\ariali.ttf"],
        ["bolditalic"] = ["/usr/share/fonts/truetype/lato/Lato-BoldItalic.ttf", "/usr/share/fonts/truetype/dejavu/DejaVuSans-BoldOblique.ttf", "/usr/share/fonts/truetype/liberation/LiberationSans-BoldItalic.ttf", @"C:\Windows\Fonts\arialbi.ttf"],
    };

    public string DefaultFontName => Family;

    public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) =>
        new((isBold ? "bold" : string.Empty) + (isItalic ? "italic" : string.Empty) is { Length: > 0 } face ? face : "regular");

    public byte[] GetFont(string faceName)
    {
        // Every face, bold or italic alike, gets the first registered font, and ResolveTypeface
        // ignores the family name. QuestPDF picks among registered fonts by family, weight and
        // style.
        if (FontManager.Registered.Count > 0)
        {
            return FontManager.Registered[0];
        }

        var path = Candidates[faceName].Concat(Candidates["regular"]).FirstOrDefault(File.Exists)
            ?? throw new FileNotFoundException("No font was found to draw the PDF with (install fonts-lato or fonts-dejavu-core).");
        return File.ReadAllBytes(path);
    }
}
