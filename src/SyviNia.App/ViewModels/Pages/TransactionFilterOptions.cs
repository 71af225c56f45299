using SyviNia.Core.Filtering;
using SyviNia.Core.Models;

namespace SyviNia.App.ViewModels.Pages;

/// <summary>A date range the Transactions filter offers.</summary>
public sealed record RangeOption(string Label, DateRangePreset Preset)
{
    public static IReadOnlyList<RangeOption> All { get; } =
    [
        new("All time", DateRangePreset.AllTime),
        new("This month", DateRangePreset.ThisMonth),
        new("Last month", DateRangePreset.LastMonth),
        new("Last 3 months", DateRangePreset.Last3Months),
        new("This year", DateRangePreset.ThisYear),
        new("Last year", DateRangePreset.LastYear),
        new("Custom range", DateRangePreset.Custom),
    ];

    public override string ToString() => Label;
}

/// <summary>The filter's all / income / expense choice.</summary>
public sealed record TypeOption(string Label, EntryType? Type)
{
    public static IReadOnlyList<TypeOption> All { get; } =
    [
        new("All types", null),
        new("Income", EntryType.Income),
        new("Expenses", EntryType.Expense),
    ];

    public override string ToString() => Label;
}

/// <summary>The filter's category choice: any, only uncategorised, or one category.</summary>
public sealed record CategoryOption(string Name, int? CategoryId, bool IsUncategorised)
{
    public static CategoryOption Any { get; } = new("All categories", null, false);

    public static CategoryOption Uncategorised { get; } = new("Uncategorised only", null, true);

    public override string ToString() => Name;
}

/// <summary>An order the list can be sorted in.</summary>
public sealed record SortOption(string Label, TransactionSort Sort)
{
    public static IReadOnlyList<SortOption> All { get; } =
    [
        new("Newest first", TransactionSort.NewestFirst),
        new("Oldest first", TransactionSort.OldestFirst),
        new("Largest first", TransactionSort.LargestFirst),
        new("Smallest first", TransactionSort.SmallestFirst),
    ];

    public override string ToString() => Label;
}
