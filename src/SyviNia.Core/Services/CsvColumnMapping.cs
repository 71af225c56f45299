namespace SyviNia.Core.Services;

/// <summary>
/// Tells the parser which columns of a CSV hold which fields and how the
/// dates are formatted. A typical bank export has a date column, a
/// description column, and either a single signed "Amount" column or a pair of
/// separate "Debit" and "Credit" columns.
/// </summary>
public sealed record CsvColumnMapping
{
    /// <summary>Column index holding the post date, 0-based.</summary>
    public required int DateColumn { get; init; }

    /// <summary>Column index holding the description / memo, 0-based.</summary>
    public required int DescriptionColumn { get; init; }

    /// <summary>
    /// Column index for a single signed amount column. Mutually exclusive with
    /// Debit and Credit.
    /// </summary>
    public int? AmountColumn { get; init; }

    /// <summary>
    /// Column index for an amount that represents money leaving an account.
    /// Used with CreditColumn when the bank exports debit and credit as
    /// separate columns.
    /// </summary>
    public int? DebitColumn { get; init; }

    /// <summary>
    /// Column index for an amount that represents money arriving in an
    /// account. Used with DebitColumn.
    /// </summary>
    public int? CreditColumn { get; init; }

    /// <summary>
    /// True when positive numbers in the amount column mean income. Set to
    /// false for credit-card style exports where purchases come in as positive
    /// numbers and payments come in as negative.
    /// </summary>
    public bool PositiveMeansIncome { get; init; } = true;

    /// <summary>
    /// Date format to try first.
    /// </summary>
    public string? DateFormat { get; init; }
}
