using System.Globalization;
using SyviNia.Core;
using SyviNia.Core.Models;
using SyviNia.Core.Services;
using CsvHelper;
using CsvHelper.Configuration;

namespace SyviNia.Data.Import;

/// <summary>
/// Reads a bank-statement CSV export without CsvHelper's type converters.
/// Every cell is read as a raw string and converted here, on the importer's side.
/// </summary>
public sealed class CsvBankStatementReader : ICsvBankStatementReader
{
    public CsvPreview Preview(Stream csv, int sampleRows = 5)
    {
        using var reader = NewReader(csv);

        // A file with no first record, or no header in it, yields an empty preview rather than an
        // error.
        if (!reader.Read() || !reader.ReadHeader())
            return new CsvPreview([], []);

        var headers = reader.HeaderRecord ?? [];
        var rows = new List<IReadOnlyList<string>>();

        while (rows.Count < sampleRows && reader.Read())
            rows.Add([.. Enumerable.Range(0, headers.Length).Select(i => reader.GetField(i) ?? string.Empty)]);

        return new CsvPreview(headers, rows);
    }

    public CsvParseResult Parse(Stream csv, CsvColumnMapping mapping)
    {
        using var reader = NewReader(csv);

        var transactions = new List<Transaction>();
        var problems = new List<CsvRowProblem>();

        if (!reader.Read() || !reader.ReadHeader())
            return new CsvParseResult(transactions, problems);

        while (reader.Read())
        {
            // Captured before the row is read, so a problem still reports the row's own number and
            // raw text when reading it throws.
            var number = reader.Parser.Row;
            var text = reader.Parser.RawRecord.Trim();

            try
            {
                if (TryReadRow(reader, mapping, out var transaction, out var reason))
                    transactions.Add(transaction!);
                else
                    problems.Add(new CsvRowProblem(number, reason!, text));
            }
            catch (Exception ex) when (ex is CsvHelperException or IndexOutOfRangeException or ArgumentOutOfRangeException)
            {
                // Most often a row with fewer fields than the header — a stray "Total" line,
                // or a row carried onto a second line by an embedded comma.
                problems.Add(new CsvRowProblem(number, "The row does not match the header.", text));
            }
        }

        return new CsvParseResult(transactions, problems);
    }

    private bool TryReadRow(CsvReader reader, CsvColumnMapping mapping, out Transaction? transaction, out string? reason)
    {
        transaction = null;
        reason = null;

        var dateText = Field(reader, mapping.DateColumn);
        if (!TryParseDate(dateText, mapping.DateFormat, out var date))
        {
            reason = string.IsNullOrWhiteSpace(dateText) ? "No date." : $"Could not read the date \"{dateText}\".";
            return false;
        }

        if (!TryReadSignedAmount(reader, mapping, out var signed, out reason))
            return false;

        // A zero amount cannot be classed as income or expense, so the row is reported instead of
        // being imported.
        if (signed == 0m)
        {
            reason = "The amount is zero.";
            return false;
        }

        var description = Field(reader, mapping.DescriptionColumn).Trim();

        transaction = new Transaction
        {
            Date = date,
            Description = string.IsNullOrWhiteSpace(description) ? "(no description)" : description,
            Amount = Math.Abs(signed),
            Type = signed > 0 ? EntryType.Income : EntryType.Expense,
            Source = TransactionSource.BankImport
        };
        return true;
    }

    private static bool TryReadSignedAmount(CsvReader reader, CsvColumnMapping mapping, out decimal signed, out string? reason)
    {
        signed = 0m;
        reason = null;

        if (mapping.AmountColumn is { } amountColumn)
        {
            var text = Field(reader, amountColumn);
            if (!TryParseAmount(text, out var raw))
            {
                reason = string.IsNullOrWhiteSpace(text) ? "No amount." : $"Could not read the amount \"{text}\".";
                return false;
            }

            // Banks differ on which sign means money in; PositiveMeansIncome flips a raw -20 to
            // +20 when negatives mean income.
            signed = mapping.PositiveMeansIncome ? raw : -raw;
            return true;
        }

        var outText = mapping.DebitColumn is { } debitColumn ? Field(reader, debitColumn) : string.Empty;
        var inText = mapping.CreditColumn is { } creditColumn ? Field(reader, creditColumn) : string.Empty;

        // Debit and credit are taken as magnitudes whatever their sign, and an unreadable cell
        // counts as zero rather than failing the row.
        var moneyOut = TryParseAmount(outText, out var debit) ? Math.Abs(debit) : 0m;
        var moneyIn = TryParseAmount(inText, out var credit) ? Math.Abs(credit) : 0m;

        if (moneyIn == 0m && moneyOut == 0m)
        {
            reason = "Neither the money-in nor the money-out column has a value.";
            return false;
        }

        // Money in minus money out, so credit 0 and debit 15.00 gives -15.00, an expense; a row
        // with both filled nets them.
        signed = moneyIn - moneyOut;
        return true;
    }

    // A raw field read through the configured csv reader, which never converts and never throws
    // for an empty cell. A null or missing field is treated as blank rather than as a reason to
    // fail the whole row.
    private static string Field(CsvReader reader, int index)
        => reader.TryGetField(index, out string? value) ? value ?? string.Empty : string.Empty;

    private static readonly string[] DateFormats =
    [
        "yyyy-MM-dd", "yyyy/MM/dd", "yyyyMMdd",
        "MM/dd/yyyy", "MM-dd-yyyy", "M/d/yyyy",
        "yyyy-MM-dd HH:mm:ss", "MM/dd/yyyy HH:mm",
        "MMM d, yyyy", "MMM dd yyyy", "d MMM yyyy", "dd MMM yyyy",
        // European ordering, kept last so an ambiguous 1/2 still resolves as month/day first.
        "dd/MM/yyyy", "dd-MM-yyyy", "dd.MM.yyyy", "dd/MM/yyyy HH:mm"
    ];

    internal static bool TryParseDate(string raw, string? explicitFormat, out DateOnly date)
    {
        date = default;
        raw = raw.Trim();
        if (raw.Length == 0)
            return false;

        // An explicit format is tried as a date first and then with a time of day, and the
        // built-in list is never consulted when it fails.
        if (!string.IsNullOrWhiteSpace(explicitFormat))
        {
            return DateOnly.TryParseExact(raw, explicitFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                || (DateTime.TryParseExact(raw, explicitFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var withTime) && ToDateOnly(withTime, out date));
        }

        // The first format that matches wins, so the order of DateFormats decides how an ambiguous
        // date is read.
        foreach (var format in DateFormats)
        {
            if (DateTime.TryParseExact(raw, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed))
                return ToDateOnly(parsed, out date);
        }

        // The last resort is a loose parse in the US culture, which reads an ambiguous day and
        // month in month-first order.
        return DateTime.TryParse(raw, UsFormats.Culture, DateTimeStyles.None, out var loose) && ToDateOnly(loose, out date);
    }

    // Keeps the calendar date and drops any time of day.
    internal static bool ToDateOnly(DateTime value, out DateOnly result)
    {
        result = DateOnly.FromDateTime(value);
        return true;
    }

    // Accepts "(42.10)" accounting notation as well as a plain signed decimal, and tolerates
    // thousands separators in either "," (US) or "." (European) style.
    internal static bool TryParseAmount(string raw, out decimal amount)
    {
        amount = 0m;
        raw = raw.Trim();
        if (raw.Length == 0)
            return false;

        // Only a value wrapped in both brackets counts as negative; a lone bracket is just dropped
        // below.
        var negative = raw.StartsWith('(') && raw.EndsWith(')');
        // Currency symbols, spaces and letters are dropped, leaving only digits, separators and
        // minus signs.
        var cleaned = new string([.. raw.Where(c => char.IsDigit(c) || c is ',' or '-' or '.')]);

        string Strip(string part) => part.Replace(".", string.Empty).Replace(",", string.Empty);

        if (cleaned.Length == 0)
            return false;

        // Whichever separator appears last is the decimal point; every earlier one is grouping.
        var lastSeparator = Math.Max(cleaned.LastIndexOf('.'), cleaned.LastIndexOf(','));
        if (lastSeparator >= 0)
        {
            var whole = Strip(cleaned[..lastSeparator]);
            var fraction = Strip(cleaned[(lastSeparator + 1)..]);
            // One or two digits after the last separator are a fraction, so "1.234,56" becomes
            // 1234.56; three are a grouping, so "1,234" becomes 1234.
            cleaned = fraction.Length is 1 or 2 ? $"{whole}.{fraction}" : $"{whole}{fraction}";
        }

        // A minus sign that is not at the start, or more than one, makes the parse fail.
        if (!decimal.TryParse(cleaned, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out amount))
            return false;

        if (negative)
            amount = -Math.Abs(amount);

        return true;
    }

    private static CsvReader NewReader(Stream csv)
    {
        // Rewind here, where it happens, rather than relying on every caller having done it.
        // A preview leaves the stream wherever the reader stopped.
        csv.Position = 0;

        var configuration = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            MissingFieldFound = null,
            BadDataFound = null,
            HeaderValidated = null,
            DetectDelimiter = true,
            TrimOptions = TrimOptions.Trim,
            IgnoreBlankLines = true
        };

        // Both the StreamReader and the CsvReader leave the stream open, so the caller can preview
        // and then parse the same stream.
        return new CsvReader(new StreamReader(csv, encoding: null, detectEncodingFromByteOrderMarks: true, bufferSize: -1, leaveOpen: true), configuration, leaveOpen: true);
    }
}
