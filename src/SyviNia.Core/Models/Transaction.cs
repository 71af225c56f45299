namespace SyviNia.Core.Models;

/// <summary>Whether money came in or went out.</summary>
public enum EntryType
{
    Income,
    Expense,
}

/// <summary>Where a transaction came from.</summary>
public enum TransactionSource
{
    Manual,
    BankImport,
    Invoice,
}

/// <summary>
/// One entry on the books. <see cref="Amount"/> is never negative; <see cref="Type"/> says whether
/// the money came in or went out.
/// </summary>
public sealed class Transaction
{
    public int Id { get; set; }

    public DateOnly Date { get; set; }

    public required string Description { get; set; }

    public decimal Amount { get; set; }

    public EntryType Type { get; set; }

    public TransactionSource Source { get; set; } = TransactionSource.Manual;

    public int? CategoryId { get; set; }

    public Category? Category { get; set; }

    /// <summary>The invoice this money was paid against, if any.</summary>
    public int? InvoiceId { get; set; }

    public Invoice? Invoice { get; set; }

    /// <summary>The bank-statement import that created this row, if any.</summary>
    public int? ImportBatchId { get; set; }

    public CsvImportBatch? ImportBatch { get; set; }

    /// <summary>The amount with its direction: negative for an expense.</summary>
    public decimal SignedAmount => Type == EntryType.Expense ? -Amount : Amount;
}
