using SyviNia.Core.Models;

namespace SyviNia.Core.Services;

/// <summary>
/// Outcome of a CSV parsing pass: the rows we could interpret and the rows we
/// could not, with a reason for each problem row.
/// </summary>
public sealed record CsvParseResult(
    IReadOnlyList<Transaction> Transactions,
    IReadOnlyList<CsvRowProblem> Problems)
{
    /// <summary>
    /// Counts only rows that were classified; every such row lands in exactly one of the two lists.
    /// </summary>
    public int TotalRows => Transactions.Count + Problems.Count;
}

public sealed record CsvRowProblem(int LineNumber, string Reason, string RawLine);
