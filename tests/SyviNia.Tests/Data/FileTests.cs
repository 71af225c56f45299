using System.Diagnostics;
using System.Text;
using SyviNia.Core.Models;
using SyviNia.Core.Services;
using SyviNia.Data.Export;
using SyviNia.Data.Import;

namespace SyviNia.Tests.Data;

public sealed class FileTests
{
    private static MemoryStream Csv(string text) => new(Encoding.UTF8.GetBytes(text));

    [Fact]
    public void A_signed_amount_column_reads_and_a_bad_date_is_a_problem_with_its_line()
    {
        var result = new CsvBankStatementReader().Parse(
            Csv("Date,Description,Amount\n2026-01-05,Client pay,\"1,234.56\"\nnot a date,Coffee,-4.50\n01/07/2026,Fee,(42.10)\n"),
            new CsvColumnMapping { DateColumn = 0, DescriptionColumn = 1, AmountColumn = 2 });

        Assert.Equal([1234.56m, 42.10m], result.Transactions.Select(t => t.Amount));
        Assert.Equal([EntryType.Income, EntryType.Expense], result.Transactions.Select(t => t.Type));
        var problem = Assert.Single(result.Problems);
        Assert.Equal(3, problem.LineNumber);
        Assert.Contains("not a date", problem.Reason);
    }

    [Fact]
    public void Debit_and_credit_columns_and_european_decimals_read()
    {
        var result = new CsvBankStatementReader().Parse(
            Csv("Date;Memo;Debit;Credit\n05.01.2026;Rent;1.234,50;\n06.01.2026;Refund;;12,00\n"),
            new CsvColumnMapping { DateColumn = 0, DescriptionColumn = 1, DebitColumn = 2, CreditColumn = 3 });

        Assert.Equal([-1234.50m, 12m], result.Transactions.Select(t => t.SignedAmount));
        Assert.Equal(new DateOnly(2026, 1, 5), result.Transactions[0].Date);
    }

    [Fact]
    public async Task Csv_export_defuses_formulas_and_doubles_quotes()
    {
        var path = Path.Combine(Path.GetTempPath(), $"syvinia-{Guid.NewGuid():N}.csv");
        await new CsvExporter().ExportAsync(
            [new Transaction { Date = new DateOnly(2026, 1, 2), Description = "=HYPERLINK(\"x\")", Amount = 5m, Type = EntryType.Income },
             new Transaction { Date = new DateOnly(2026, 1, 3), Description = "-Fee", Amount = 4.5m, Type = EntryType.Expense }], path);

        var lines = await File.ReadAllLinesAsync(path);
        File.Delete(path);
        Assert.StartsWith("2026-01-02,\"'=HYPERLINK(\"\"x\"\")\",Uncategorised,Income,5.00", lines[1]);
        // An expense's signed amount stays a number.
        Assert.Equal("2026-01-03,'-Fee,Uncategorised,Expense,4.50,-4.50,Manual", lines[2]);
    }

    [Fact]
    public void An_invoice_pdf_reads_back_with_its_company_number_client_and_total()
    {
        var invoice = new Invoice
        {
            Number = "1042", IssueDate = new DateOnly(2026, 3, 1), DueDate = new DateOnly(2026, 3, 31),
            Subtotal = 1200m, Tax = 60m, Total = 1260m, Client = new Client { Name = "Acme Widgets", City = "Madison", State = "WI" },
        };
        invoice.LineItems.Add(new InvoiceLineItem { Description = "Website redesign", Quantity = 1, UnitPrice = 1200m, Amount = 1200m });
        var path = Path.Combine(Path.GetTempPath(), $"syvinia-{Guid.NewGuid():N}.pdf");
        using (var file = File.Create(path))
        {
            new PdfExporter().WriteInvoice(invoice, new Company { LegalName = "Birch Studio LLC", DisplayName = "Birch Studio" }, file);
        }

        var text = PdfText(path);
        File.Delete(path);
        Assert.Contains("Birch Studio", text);
        Assert.Contains("#1042", text);
        Assert.Contains("Acme Widgets", text);
        Assert.Contains("USD 1,260.00", text);
        // An amount of 1,000 or more fits its column on one line.
        Assert.DoesNotContain("USD\n", text);
        Assert.Contains("Page 1 of 1", text);
    }

    internal static string PdfText(string path)
    {
        using var process = Process.Start(new ProcessStartInfo("pdftotext", [path, "-"]) { RedirectStandardOutput = true })!;
        var text = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return text;
    }
}
