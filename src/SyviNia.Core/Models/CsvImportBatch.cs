namespace SyviNia.Core.Models;

/// <summary>
/// Records one imported bank CSV file: the file name, when it was imported, and how many
/// rows it contained. The audit trail that says this batch of transactions came from this file.
/// </summary>
public sealed class CsvImportBatch
{
    public int Id { get; set; }

    public DateTimeOffset ImportedAt { get; set; }

    public required string SourceFileName { get; set; }

    public string? BankAccountLabel { get; set; }

    /// <summary>
    /// Set by the importer; it is not derived from the Transactions count, so the two may differ.
    /// </summary>
    public int RowCount { get; set; }

    /// <summary>Transactions created by this import.</summary>
    public ICollection<Transaction> Transactions { get; } = [];
}
