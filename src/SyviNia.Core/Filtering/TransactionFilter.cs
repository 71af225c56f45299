using SyviNia.Core.Models;

namespace SyviNia.Core.Filtering;

/// <summary>The orders the transaction list can be shown in.</summary>
public enum TransactionSort
{
    NewestFirst,
    OldestFirst,
    LargestFirst,
    SmallestFirst,
}

/// <summary>What the Transactions page narrows the loaded list by, and how it sorts it.</summary>
public sealed record TransactionFilter
{
    /// <summary>Matched, ignoring case, against the description and the category name.</summary>
    public string? Search { get; init; }

    public DateOnly? From { get; init; }

    public DateOnly? To { get; init; }

    public EntryType? Type { get; init; }

    public int? CategoryId { get; init; }

    /// <summary>Only transactions with no category.</summary>
    public bool UncategorisedOnly { get; init; }

    public TransactionSort Sort { get; init; }

    /// <summary>True when any part hides rows; the sort alone narrows nothing.</summary>
    public bool IsNarrowing =>
        !string.IsNullOrWhiteSpace(Search) || From is not null || To is not null
        || Type is not null || CategoryId is not null || UncategorisedOnly;

    public IReadOnlyList<Transaction> Apply(IEnumerable<Transaction> transactions)
    {
        var search = Search?.Trim();
        var matching = transactions.Where(t =>
            (string.IsNullOrEmpty(search)
                || t.Description.Contains(search, StringComparison.OrdinalIgnoreCase)
                || (t.Category?.Name.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false))
            && (From is null || t.Date >= From)
            && (To is null || t.Date <= To)
            && (Type is null || t.Type == Type)
            && (CategoryId is null || t.CategoryId == CategoryId)
            && (!UncategorisedOnly || t.CategoryId is null));

        // Id breaks ties so rows on one date keep the order they were entered in.
        return Sort switch
        {
            TransactionSort.OldestFirst => [.. matching.OrderBy(t => t.Date).ThenBy(t => t.Id)],
            TransactionSort.LargestFirst => [.. matching.OrderByDescending(t => t.Amount).ThenByDescending(t => t.Date)],
            TransactionSort.SmallestFirst => [.. matching.OrderBy(t => t.Amount).ThenByDescending(t => t.Date)],
            _ => [.. matching.OrderByDescending(t => t.Date).ThenByDescending(t => t.Id)],
        };
    }
}

/// <summary>The date ranges offered beside a custom from/to.</summary>
public enum DateRangePreset
{
    AllTime,
    ThisMonth,
    LastMonth,
    Last3Months,
    ThisYear,
    LastYear,
    Custom,
}

public static class DateRange
{
    /// <summary>The first and last day a preset covers on <paramref name="today"/>; null ends are open (all time, or custom).</summary>
    public static (DateOnly? From, DateOnly? To) Resolve(DateRangePreset preset, DateOnly today)
    {
        var month = new DateOnly(today.Year, today.Month, 1);
        return preset switch
        {
            DateRangePreset.ThisMonth => (month, month.AddMonths(1).AddDays(-1)),
            DateRangePreset.LastMonth => (month.AddMonths(-1), month.AddDays(-1)),
            DateRangePreset.Last3Months => (month.AddMonths(-2), today),
            DateRangePreset.ThisYear => (new DateOnly(today.Year, 1, 1), new DateOnly(today.Year, 12, 31)),
            DateRangePreset.LastYear => (new DateOnly(today.Year - 1, 1, 1), new DateOnly(today.Year - 1, 12, 31)),
            _ => (null, null),
        };
    }
}

/// <summary>The count and money of the rows a filter shows.</summary>
public sealed record FilteredTotals(int Count, decimal Income, decimal Expenses)
{
    public decimal Net => Income - Expenses;

    public static FilteredTotals Of(IReadOnlyCollection<Transaction> transactions) => new(
        transactions.Count,
        transactions.Where(t => t.Type == EntryType.Income).Sum(t => t.Amount),
        transactions.Where(t => t.Type == EntryType.Expense).Sum(t => t.Amount));
}
