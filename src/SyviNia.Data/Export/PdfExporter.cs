/*
 * Renders invoices, profit-and-loss and cash-flow reports, and Schedule C worksheets as A4 PDFs
 * with QuestPDF, writing each into a stream the caller supplies. Each public Write method builds
 * one page template from shared parts: Setup for size and default text, a header, a spaced content
 * column of sections, and Footer. It then generates the PDF into the stream, and QuestPDF flows
 * long content onto further pages with the same header and footer. The static constructor sets the
 * licence and registers bundled fonts once, before any Write method can run.
 */
using SyviNia.Core;
using SyviNia.Core.Models;
using SyviNia.Core.Reporting;
using SyviNia.Core.Services;
using QuestPDF.Drawing;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace SyviNia.Data.Export;

/// <summary>
/// Renders the printable documents — invoices, the income statement,
/// the cash-flow statement and the Schedule C worksheet — with QuestPDF.
/// </summary>
public sealed class PdfExporter : IPdfExporter
{
    // The palette, as hex.
    private const string Brand900 = "#0B1D2E";
    /// <summary>
    /// Shades run from darkest (900) to lightest (50): 900 for titles and heavy rules, 700 as the
    /// default body text, 400 for labels and secondary text, 100 for light borders, and 50 for
    /// header-cell fill and body-cell rules.
    /// </summary>
    private const string Brand700 = "#183A59";
    private const string Brand400 = "#4A79A8";
    private const string Brand100 = "#D8E3F0";
    private const string Brand50 = "#EEF3F9";

    /// <summary>Money received and positive balances.</summary>
    private const string Accent700 = "#047857";

    /// <summary>Losses and negative balances.</summary>
    private const string Red600 = "#E7000B";

    /// <summary>
    /// A static constructor runs once per process, before the first instance is created or any
    /// static member is used, so every Write call sees the licence and fonts already set up.
    /// </summary>
    static PdfExporter()
    {
        // QuestPDF requires a licence type to be set before it will generate documents.
        QuestPDF.Settings.License = LicenseType.Community;

        // Fonts must be registered before any document is laid out for text styles to resolve to
        // them; otherwise QuestPDF uses the fonts installed on the system.
        RegisterBundledFonts();
    }

    /// <summary>
    /// Registers the font files that ship with the program, found under
    /// <i>resources/fonts/</i> one level above the application folder.
    /// A missing folder or a file that can't be read is skipped.
    /// </summary>
    private static void RegisterBundledFonts()
    {
        // GetFullPath collapses the "..", so an application folder of /app/bin gives
        // /app/resources/fonts.
        var directory = Path.GetFullPath(
            Path.Combine(AppContext.BaseDirectory, "..", "resources", "fonts"));

        if (!Directory.Exists(directory))
        {
            return;
        }

        // Only .ttf files directly in the folder are picked up; subfolders are not searched and
        // other font formats are ignored.
        foreach (var file in Directory.EnumerateFiles(directory, "*.ttf"))
        {
            try
            {
                // The stream is disposed after registration, and registration happens before the
                // next file is opened.
                using var stream = File.OpenRead(file);
                FontManager.RegisterFont(stream);
            }
            // Unreadable — skip it and fall back to the system fonts rather
            // than failing the export.
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
            }
        }
    }

    /// <summary>
    /// Lays out an invoice as a header with sender and invoice details, then bill-to, line items,
    /// right-aligned totals and optional notes, with the repeating footer.
    /// </summary>
    public void WriteInvoice(Invoice invoice, Company company, Stream destination)
    {
        // The formatter is fetched once and passed into each section, so every amount in the
        // document uses the same formatting.
        Func<decimal, string> money = MoneyFormatter();

        Document.Create(document => document.Page(page =>
        {
            Setup(page);

            page.Header().Element(header => InvoiceHeader(header, invoice, company));

            page.Content().PaddingVertical(24).Column(column =>
            {
                column.Spacing(20);

                column.Item().Element(element => BillTo(element, invoice));
                column.Item().Element(element => LineItemTable(element, invoice, money));
                column.Item().AlignRight().Element(element => InvoiceTotals(element, invoice, money));

                // Whitespace-only notes count as absent, so no empty "Notes" heading is printed.
                if (!string.IsNullOrWhiteSpace(invoice.Notes))
                {
                    column.Item().PaddingTop(8).Column(notes =>
                    {
                        notes.Item().Text("Notes").FontSize(9).FontColor(Brand400);
                        notes.Item().PaddingTop(4).Text(invoice.Notes).FontSize(10).FontColor(Brand700);
                    });
                }
            });

            Footer(page, company);
        }))
        .GeneratePdf(destination);
    }

    /// <summary>
    /// Lays out the income statement as four summary cards, income and expense category tables, a
    /// monthly table and a closing disclaimer; taxRatePercent only affects the estimated-tax card
    /// and its label.
    /// </summary>
    public void WriteProfitAndLoss(
        ProfitAndLoss report, Company company, decimal taxRatePercent, Stream destination)
    {
        Func<decimal, string> money = MoneyFormatter();

        Document.Create(document => document.Page(page =>
        {
            Setup(page);

            page.Header().Element(header => ReportHeader(header, "Profit & Loss", report, company));

            page.Content().PaddingVertical(24).Column(column =>
            {
                column.Spacing(20);

                // Four RelativeItems with equal weight share the row width evenly after the
                // 12-point gaps.
                column.Item().Row(row =>
                {
                    row.Spacing(12);
                    row.RelativeItem().Element(element =>
                        StatCard(element, "Total income", money(report.TotalIncome), Brand900));
                    row.RelativeItem().Element(element =>
                        StatCard(element, "Total expenses", money(report.TotalExpenses), Brand900));
                    // A net profit of exactly zero counts as non-negative and is shown in green.
                    row.RelativeItem().Element(element =>
                        StatCard(element, "Net profit", money(report.NetProfit),
                            report.NetProfit >= 0 ? Accent700 : Red600));
                    // The rate in the label is formatted with the current culture, unlike the
                    // amounts: 21.5 prints as "21.5" and 25 as "25", while 7.125 rounds to "7.13".
                    row.RelativeItem().Element(element =>
                        StatCard(element,
                            $"Estimated tax ({taxRatePercent:0.##}%)",
                            money(report.EstimatedTax(taxRatePercent)),
                            Brand900));
                });

                column.Item().Element(element =>
                    CategoryTable(element, "Income by category", report.IncomeByCategory, money));
                column.Item().Element(element =>
                    CategoryTable(element, "Expenses by category", report.ExpensesByCategory, money));
                column.Item().Element(element => MonthlyTable(element, report, money));

                column.Item().PaddingTop(8)
                    .Text("Estimated tax is a rough set-aside figure based on the rate you entered. " +
                          "It is not tax advice or a filing.")
                    .FontSize(8).FontColor(Brand400).Italic();
            });

            Footer(page, company);
        }))
        .GeneratePdf(destination);
    }

    /// <summary>
    /// Uses the same ProfitAndLoss data as the income statement, but shows only three cards and the
    /// monthly table: income as money in, expenses as money out and net profit as net movement.
    /// </summary>
    public void WriteCashFlow(ProfitAndLoss report, Company company, Stream destination)
    {
        Func<decimal, string> money = MoneyFormatter();

        Document.Create(document => document.Page(page =>
        {
            Setup(page);

            page.Header().Element(header => ReportHeader(header, "Cash Flow", report, company));

            page.Content().PaddingVertical(24).Column(column =>
            {
                column.Spacing(20);

                column.Item().Row(row =>
                {
                    row.Spacing(12);
                    row.RelativeItem().Element(element =>
                        StatCard(element, "Money in", money(report.TotalIncome), Accent700));
                    row.RelativeItem().Element(element =>
                        StatCard(element, "Money out", money(report.TotalExpenses), Brand900));
                    row.RelativeItem().Element(element =>
                        StatCard(element, "Net movement", money(report.NetProfit),
                            report.NetProfit >= 0 ? Accent700 : Red600));
                });

                column.Item().Element(element => MonthlyTable(element, report, money));
            });

            Footer(page, company);
        }))
        .GeneratePdf(destination);
    }

    /// <summary>
    /// Builds its own header instead of using ReportHeader: the legal name and optional tax ID on
    /// the left, the title and tax year on the right, since the worksheet covers a tax year rather
    /// than a date range.
    /// </summary>
    public void WriteScheduleC(ScheduleCWorksheet worksheet, Company company, Stream destination)
    {
        Func<decimal, string> money = MoneyFormatter();

        Document.Create(document => document.Page(page =>
        {
            Setup(page);

            page.Header().BorderBottom(2).BorderColor(Brand900).PaddingBottom(12).Row(row =>
            {
                row.RelativeItem().Column(column =>
                {
                    column.Item().Text(company.LegalName).FontSize(16).Bold().FontColor(Brand900);
                    // The pattern match both tests for null and binds the value, so the tax ID
                    // line is left out when there is none.
                    if (company.FormattedTaxId is { } taxId)
                    {
                        column.Item().PaddingTop(2).Text(taxId).FontSize(9).FontColor(Brand400);
                    }
                });

                row.ConstantItem(240).AlignRight().Column(column =>
                {
                    column.Item().AlignRight().Text("SCHEDULE C WORKSHEET")
                        .FontSize(14).Bold().FontColor(Brand900);
                    // The year is formatted with UsFormats.Culture so it does not depend on the
                    // machine's culture settings.
                    column.Item().PaddingTop(4).AlignRight()
                        .Text($"Tax year {worksheet.Year.ToString(UsFormats.Culture)}")
                        .FontSize(10).FontColor(Brand400);
                });
            });

            page.Content().PaddingVertical(24).Column(column =>
            {
                column.Spacing(20);

                column.Item().Row(row =>
                {
                    row.Spacing(12);
                    row.RelativeItem().Element(element =>
                        StatCard(element, "Line 1 — Gross receipts", money(worksheet.GrossReceipts), Brand900));
                    row.RelativeItem().Element(element =>
                        StatCard(element, "Line 28 — Total expenses", money(worksheet.TotalExpenses), Brand900));
                    row.RelativeItem().Element(element => StatCard(
                        element,
                        "Line 31 — Net profit or loss",
                        money(worksheet.NetProfitOrLoss),
                        worksheet.NetProfitOrLoss >= 0 ? Accent700 : Red600));
                });

                column.Item().Column(section =>
                {
                    section.Item().PaddingBottom(6).Text("Part II — Expenses")
                        .FontSize(11).SemiBold().FontColor(Brand900);

                    // The "Line" and "Amount" columns are fixed at 50 and 110 points, and the
                    // category label takes the remaining width.
                    section.Item().Table(table =>
                    {
                        table.ColumnsDefinition(columns =>
                        {
                            columns.ConstantColumn(50);
                            columns.RelativeColumn();
                            columns.ConstantColumn(110);
                        });

                        // These header cells are added as an ordinary first row, not through
                        // table.Header, so unlike the invoice and monthly tables they are not
                        // repeated if the table breaks across pages.
                        table.Cell().Element(HeaderCell).Text("Line");
                        table.Cell().Element(HeaderCell).Text("Category");
                        table.Cell().Element(HeaderCell).AlignRight().Text("Amount");

                        // Each line adds exactly three cells, one per column, so the cells stay
                        // aligned with their columns; an empty ExpenseLines leaves only the header
                        // row.
                        foreach (var line in worksheet.ExpenseLines)
                        {
                            table.Cell().Element(BodyCell).Text(line.Number).SemiBold();
                            table.Cell().Element(BodyCell).Text(line.Label);
                            table.Cell().Element(BodyCell).AlignRight().Text(money(line.Amount));
                        }
                    });
                });

                // With unassigned categories named Software and Travel, the note reads "…no
                // Schedule C line: Software, Travel."
                if (worksheet.HasUnassignedExpenses)
                {
                    column.Item()
                        .Text("Included in line 27a because their category names no Schedule C line: " +
                              string.Join(", ", worksheet.UnassignedExpenses.Select(total => total.CategoryName)) +
                              ".")
                        .FontSize(8).FontColor(Brand400).Italic();
                }

                column.Item().PaddingTop(8).Text(text =>
                {
                    // The default style set on the text block applies to every span added after
                    // it.
                    text.DefaultTextStyle(style => style
                        .FontSize(8).FontColor(Brand400).Italic());
                    text.Span(
                        "This is a worksheet produced from the transactions you recorded, " +
                        "not a tax return. It does not account for depreciation schedules, " +
                        "home-office allocation, vehicle mileage rules, inventory or cost " +
                        "of goods sold. It is not tax advice.");
                });
            });

            Footer(page, company);
        }))
        .GeneratePdf(destination);
    }

    // --- Page furniture -------------------------------------------------

    private static void Setup(PageDescriptor page)
    {
        // A4 with 36-point margins, which is half an inch since a point is 1/72 inch, leaves a
        // content area of roughly 523 by 770 points.
        page.Size(PageSizes.A4);
        page.Margin(36);
        // The page-wide default style applies wherever a text element does not set its own size or
        // color.
        page.DefaultTextStyle(style => style.FontSize(10).FontColor(Brand700));
    }

    private static void Footer(PageDescriptor page, Company company)
    {
        // The order of fluent calls sets the spacing: 12 points of space above the rule, the rule,
        // then 8 points between the rule and the footer text.
        page.Footer().PaddingTop(12).BorderTop(1).BorderColor(Brand100).PaddingTop(8).Row(row =>
        {
            row.RelativeItem().Text(company.LegalName).FontSize(8).FontColor(Brand400);
            row.RelativeItem().AlignRight().Text(text =>
            {
                text.DefaultTextStyle(style => style.FontSize(8).FontColor(Brand400));
                text.Span("Page ");
                // CurrentPageNumber and TotalPages are placeholders filled in at layout time, so
                // each page reads like "Page 2 of 3".
                text.CurrentPageNumber();
                text.Span(" of ");
                text.TotalPages();
            });
        });
    }

    // --- Sections --------------------------------------------------------

    private static void InvoiceHeader(
        IContainer container, Invoice invoice, Company company) =>
        container.BorderBottom(2).BorderColor(Brand900).PaddingBottom(12).Row(row =>
        {
            // The right column is fixed at 190 points, so on the roughly 523-point content width
            // the company block gets about 333 points and wraps long addresses there.
            row.RelativeItem().Column(column =>
            {
                column.Item().Text(company.DisplayName).FontSize(18).Bold().FontColor(Brand900);

                // Address and tax ID lines are each printed only when the company supplies them;
                // with neither, only the display name remains.
                if (company.FormattedAddress is { } address)
                {
                    column.Item().PaddingTop(4).Text(address).FontSize(9).FontColor(Brand400);
                }

                if (company.FormattedTaxId is { } taxId)
                {
                    column.Item().Text(taxId).FontSize(9).FontColor(Brand400);
                }
            });

            row.ConstantItem(190).AlignRight().Column(column =>
            {
                column.Item().AlignRight().Text("INVOICE").FontSize(18).Bold().FontColor(Brand900);
                column.Item().AlignRight().PaddingTop(6).Text("#" + invoice.Number)
                    .FontSize(11).SemiBold();
                column.Item().AlignRight().Text("Issued " + Date(invoice.IssueDate))
                    .FontSize(9).FontColor(Brand400);
                column.Item().AlignRight().Text("Due " + Date(invoice.DueDate))
                    .FontSize(9).FontColor(Brand400);
            });
        });

    /// <summary>
    /// A missing client prints "(no client)" and leaves out the address and email lines.
    /// </summary>
    private static void BillTo(IContainer container, Invoice invoice) =>
        container.Column(column =>
        {
            column.Item().Text("Bill to").FontSize(9).FontColor(Brand400);
            column.Item().PaddingTop(4).Text(invoice.Client?.Name ?? "(no client)")
                .FontSize(12).SemiBold().FontColor(Brand900);

            if (invoice.Client?.FormattedAddress is { } address)
            {
                column.Item().Text(address).FontSize(9).FontColor(Brand400);
            }

            if (!string.IsNullOrWhiteSpace(invoice.Client?.Email))
            {
                // The null-forgiving operators hold because the IsNullOrWhiteSpace check just
                // above has proved that both Client and Email are non-null.
                column.Item().Text(invoice.Client!.Email!)
                    .FontSize(9).FontColor(Brand400);
            }
        });

    private static void LineItemTable(
        IContainer container, Invoice invoice, Func<decimal, string> money) =>
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                columns.RelativeColumn();
                columns.ConstantColumn(60);
                columns.ConstantColumn(90);
                columns.ConstantColumn(90);
            });

            // A table.Header block is repeated at the top of each page when the line items run
            // onto further pages.
            table.Header(header =>
            {
                header.Cell().Element(HeaderCell).Text("Description");
                header.Cell().Element(HeaderCell).AlignRight().Text("Qty");
                header.Cell().Element(HeaderCell).AlignRight().Text("Unit price");
                header.Cell().Element(HeaderCell).AlignRight().Text("Amount");
            });

            foreach (var line in invoice.LineItems)
            {
                table.Cell().Element(BodyCell).Text(line.Description);
                // Quantities print with up to two decimals in UsFormats.Culture: 2 becomes "2",
                // 1.5 becomes "1.5" and 0.333 becomes "0.33".
                table.Cell().Element(BodyCell).AlignRight()
                    .Text(line.Quantity.ToString("0.##", UsFormats.Culture));
                table.Cell().Element(BodyCell).AlignRight().Text(money(line.UnitPrice));
                table.Cell().Element(BodyCell).AlignRight()
                    .Text(money(line.Amount)).SemiBold();
            }
        });

    /// <summary>
    /// Prints Subtotal, Tax and Total exactly as the invoice holds them; nothing is added up here.
    /// The 240-point block gives each label 130 points and each amount 110.
    /// </summary>
    private static void InvoiceTotals(
        IContainer container, Invoice invoice, Func<decimal, string> money) =>
        container.Width(240).Column(column =>
        {
            column.Item().Row(row =>
            {
                row.RelativeItem().Text("Subtotal").FontColor(Brand400);
                row.ConstantItem(110).AlignRight().Text(money(invoice.Subtotal));
            });

            column.Item().PaddingTop(4).Row(row =>
            {
                row.RelativeItem().Text("Tax").FontColor(Brand400);
                row.ConstantItem(110).AlignRight().Text(money(invoice.Tax));
            });

            column.Item().PaddingTop(8).BorderTop(1).BorderColor(Brand100).PaddingTop(8).Row(row =>
            {
                row.RelativeItem().Text("Total").SemiBold().FontColor(Brand900);
                row.ConstantItem(110).AlignRight()
                    .Text(money(invoice.Total)).FontSize(13).Bold().FontColor(Brand900);
            });
        });

    /// <summary>
    /// Used by both the income statement and the cash flow; title and period sit on the left, with
    /// the display and legal names in a 220-point right column.
    /// </summary>
    private static void ReportHeader(
        IContainer container, string title, ProfitAndLoss report, Company company) =>
        container.BorderBottom(2).BorderColor(Brand900).PaddingBottom(12).Row(row =>
        {
            row.RelativeItem().Column(column =>
            {
                column.Item().Text(title).FontSize(18).Bold().FontColor(Brand900);
                // The period is printed as "From – To" with an en dash, and both dates use the
                // same Date helper.
                column.Item().PaddingTop(2).Text(Date(report.From) + " – " + Date(report.To))
                    .FontSize(10).FontColor(Brand400);
            });

            row.ConstantItem(220).AlignRight().Column(column =>
            {
                column.Item().AlignRight().Text(company.DisplayName)
                    .FontSize(12).SemiBold().FontColor(Brand900);
                column.Item().AlignRight().Text(company.LegalName).FontSize(9).FontColor(Brand400);
            });
        });

    /// <summary>A figure and its label in a bordered card.</summary>
    private static void StatCard(
        IContainer container, string label, string value, string valueColor) =>
        container
            .Border(1).BorderColor(Brand100).Background(Colors.White).Padding(10)
            .Column(column =>
            {
                // The label is small and muted so the bold 13-point value in the caller's color
                // stands out.
                column.Item().Text(label).FontSize(8).FontColor(Brand400);
                column.Item().PaddingTop(4).Text(value)
                    .FontSize(13).Bold().FontColor(valueColor);
            });

    /// <summary>
    /// Rows are printed in the order the list gives them, with no header row; an empty list prints
    /// a placeholder line under the title instead of an empty table.
    /// </summary>
    private static void CategoryTable(
        IContainer container,
        string title,
        IReadOnlyList<CategoryTotal> rows,
        Func<decimal, string> money) =>
        container.Column(column =>
        {
            column.Item().Text(title).FontSize(11).SemiBold().FontColor(Brand900);

            if (rows.Count == 0)
            {
                column.Item().PaddingTop(6).Text("Nothing in this period.")
                    .FontSize(9).FontColor(Brand400).Italic();
                // Returning here skips the table, so an empty category list adds no table at all.
                return;
            }

            column.Item().PaddingTop(6).Table(table =>
            {
                table.ColumnsDefinition(columns =>
                {
                    columns.RelativeColumn();
                    columns.ConstantColumn(110);
                });

                foreach (var row in rows)
                {
                    table.Cell().Element(BodyCell).Text(row.CategoryName);
                    table.Cell().Element(BodyCell).AlignRight().Text(money(row.Amount));
                }
            });
        });

    /// <summary>
    /// Unlike CategoryTable, an empty Months list is not special-cased: the table then shows only
    /// its header row.
    /// </summary>
    private static void MonthlyTable(
        IContainer container, ProfitAndLoss report, Func<decimal, string> money) =>
        container.Column(column =>
        {
            column.Item().Text("Month by month").FontSize(11).SemiBold().FontColor(Brand900);

            column.Item().PaddingTop(6).Table(table =>
            {
                table.ColumnsDefinition(columns =>
                {
                    columns.RelativeColumn();
                    columns.ConstantColumn(100);
                    columns.ConstantColumn(100);
                    columns.ConstantColumn(100);
                });

                table.Header(header =>
                {
                    header.Cell().Element(HeaderCell).Text("Month");
                    header.Cell().Element(HeaderCell).AlignRight().Text("Income");
                    header.Cell().Element(HeaderCell).AlignRight().Text("Expenses");
                    header.Cell().Element(HeaderCell).AlignRight().Text("Net");
                });

                // Each month adds four cells, matching the four defined columns, so rows stay
                // aligned.
                foreach (var month in report.Months)
                {
                    table.Cell().Element(BodyCell).Text(UsFormats.ShortMonthYear(month.Month));
                    table.Cell().Element(BodyCell).AlignRight().Text(money(month.Income));
                    table.Cell().Element(BodyCell).AlignRight().Text(money(month.Expenses));
                    // Net is colored by sign like the summary cards, with zero shown in green, and
                    // is set semi-bold so it stands out from income and expenses.
                    table.Cell().Element(BodyCell).AlignRight()
                        .Text(money(month.Net)).FontColor(month.Net >= 0 ? Accent700 : Red600).SemiBold();
                }
            });
        });

    // --- Cells -----------------------------------------------------------

    private static IContainer HeaderCell(IContainer container) =>
        container.Background(Brand50).BorderBottom(1).BorderColor(Brand100)
            .PaddingVertical(6).PaddingHorizontal(8)
            .DefaultTextStyle(style => style.FontSize(9).SemiBold().FontColor(Brand400));

    /// <summary>
    /// Body rows are separated by the lightest palette shade, which is lighter than the header's
    /// bottom border, and cells use the same padding as header cells so columns line up.
    /// </summary>
    private static IContainer BodyCell(IContainer container) =>
        container.BorderBottom(1).BorderColor(Brand50)
            .PaddingVertical(6).PaddingHorizontal(8);

    /// <summary>
    /// All dates in the documents go through this one helper, so changing the date style here
    /// changes it everywhere.
    /// </summary>
    private static string Date(DateOnly date) => UsFormats.Medium(date);

    /// <summary>
    /// Returns the Money.FormatWithCode method group as a delegate, which the Write methods fetch
    /// once per document and hand to each section.
    /// </summary>
    private static Func<decimal, string> MoneyFormatter() => Money.FormatWithCode;
}
