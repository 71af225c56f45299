/*
 * Builds CSV text in memory for transactions, invoices or a profit-and-loss report, then writes it
 * to a file in one step. Each public method adds a header row and one row per item through Row.
 * Row escapes every cell with Escape, joins the cells with commas and ends the line with CRLF.
 * WriteAsync then writes the whole buffer as UTF-8. Dates are written as yyyy-MM-dd in the
 * invariant culture, and money goes through Money.FormatPlain.
 */
using System.Globalization;
using System.Text;
using SyviNia.Core;
using SyviNia.Core.Models;
using SyviNia.Core.Reporting;
using SyviNia.Core.Services;

namespace SyviNia.Data.Export;

public sealed class CsvExporter : ITransactionExporter
{
    /// <summary>
    /// Each data row must keep the header's column order. A missing category is written as
    /// "Uncategorised", any type other than Income as "Expense", and any source other than
    /// BankImport as "Manual".
    /// </summary>
    public Task ExportAsync(IReadOnlyList<Transaction> transactions, string path, CancellationToken cancellationToken = default)
    {
        var csv = new StringBuilder();
        Row(csv, "Date", "Description", "Category", "Type", "Amount", "Signed amount", "Source");

        foreach (var transaction in transactions)
        {
            Row(csv,
                Date(transaction.Date),
                transaction.Description,
                transaction.Category?.Name ?? "Uncategorised",
                transaction.Type == EntryType.Income ? "Income" : "Expense",
                Money.FormatPlain(transaction.Amount),
                Money.FormatPlain(transaction.SignedAmount),
                transaction.Source == TransactionSource.BankImport ? "Bank import" : "Manual");
        }

        return WriteAsync(path, csv, cancellationToken);
    }

    public Task ExportInvoicesAsync(IReadOnlyList<Invoice> invoices, string path, CancellationToken cancellationToken = default)
    {
        var csv = new StringBuilder();
        Row(csv, "Invoice", "Client", "Issued", "Due", "Status", "Subtotal", "Tax", "Total", "Paid", "Outstanding");

        foreach (var invoice in invoices)
        {
            // Paid sums every payment and is 0 when there are none. Outstanding can go negative: a
            // total of 100 with payments of 60 and 50 gives paid 110 and outstanding -10.
            var paid = invoice.Payments.Sum(payment => payment.Amount);

            Row(csv,
                invoice.Number,
                invoice.Client?.Name ?? string.Empty,
                Date(invoice.IssueDate),
                Date(invoice.DueDate),
                invoice.Status.ToString(),
                Money.FormatPlain(invoice.Subtotal),
                Money.FormatPlain(invoice.Tax),
                Money.FormatPlain(invoice.Total),
                Money.FormatPlain(paid),
                Money.FormatPlain(invoice.Total - paid));
        }

        return WriteAsync(path, csv, cancellationToken);
    }

    public Task ExportProfitAndLossAsync(ProfitAndLoss report, string path, CancellationToken cancellationToken = default)
    {
        var csv = new StringBuilder();

        // The report is several blocks with different column counts in one file. Row with no cells
        // writes only CRLF, which leaves a blank line between blocks.
        Row(csv, "Profit and loss", $"{Date(report.From)} to {Date(report.To)}");
        Row(csv);

        Row(csv, "Section", "Category", "Amount");
        foreach (var category in report.IncomeByCategory)
            Row(csv, "Income", category.CategoryName, Money.FormatPlain(category.Amount));
        Row(csv, "Income", "Total income", Money.FormatPlain(report.TotalIncome));
        Row(csv);

        foreach (var category in report.ExpensesByCategory)
            Row(csv, "Expenses", category.CategoryName, Money.FormatPlain(category.Amount));
        Row(csv, "Expenses", "Total expenses", Money.FormatPlain(report.TotalExpenses));
        Row(csv);

        // The empty category cell keeps the net profit figure in the same third column as the
        // amounts above it.
        Row(csv, "Net profit", string.Empty, Money.FormatPlain(report.NetProfit));
        Row(csv);

        Row(csv, "Month", "Income", "Expenses", "Net");
        foreach (var month in report.Months)
            Row(csv, month.Month.ToString("yyyy-MM", CultureInfo.InvariantCulture), Money.FormatPlain(month.Income), Money.FormatPlain(month.Expenses), Money.FormatPlain(month.Net));

        return WriteAsync(path, csv, cancellationToken);
    }

    private static string Date(DateOnly date) => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    private static void Row(StringBuilder csv, params string[] cells)
    {
        csv.Append(string.Join(',', cells.Select(Escape))).Append("\r\n");
    }

    private static string Escape(string cell)
    {
        // A null cell is written as an empty field.
        var text = cell ?? string.Empty;

        // Spreadsheet software will run a cell that begins with these as a formula, and a
        // description comes from the bank's export, not from you. A plain number such as -42.10
        // is no formula, and stays a number.
        if (text.Length > 0 && text[0] is '=' or '+' or '-' or '@'
            && !decimal.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _))
            text = "'" + text;

        // A cell is quoted only if it holds a comma, a quote or a line break, and inner quotes are
        // doubled, so Say "hi" becomes "Say ""hi""".
        if (!text.Contains(',', StringComparison.Ordinal) && !text.Contains('"', StringComparison.Ordinal)
            && !text.Contains('\n', StringComparison.Ordinal) && !text.Contains('\r', StringComparison.Ordinal))
        {
            return text;
        }

        return "\"" + text.Replace("\"", "\"\"", StringComparison.Ordinal) + "\"";
    }

    private static async Task WriteAsync(string path, StringBuilder csv, CancellationToken cancellationToken)
    {
        // A bare file name has no directory part, so nothing is created and the file lands
        // relative to the current directory.
        var directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(directory))
            Directory.CreateDirectory(directory);

        // The byte order mark is what makes Excel read the currency symbol and accented
        // description text correctly when opening the file directly.
        await File.WriteAllTextAsync(path, csv.ToString(), new UTF8Encoding(encoderShouldEmitUTF8Identifier: true), cancellationToken);
    }
}
