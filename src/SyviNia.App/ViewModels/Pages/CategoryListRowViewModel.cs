using SyviNia.Core.Models;

namespace SyviNia.App.ViewModels.Pages;

/// <summary>One category as the list shows it: a name, a use count, and its Schedule C line.</summary>
/// <param name="category">The category described.</param>
/// <param name="transactionCount">How many transactions are filed under this category.</param>
public sealed class CategoryListRowViewModel(Category category, int transactionCount)
{
    /// <summary>The category this row describes.</summary>
    public Category Model { get; } = category;

    /// <summary>The category's id, for commands.</summary>
    public int Id => Model.Id;

    /// <summary>The category's name.</summary>
    public string Name => Model.Name;

    /// <summary>How many transactions are filed under this category.</summary>
    public int TransactionCount { get; } = transactionCount;

    /// <summary>The usage for display — "Unused" rather than "0 transactions".</summary>
    public string UsageLabel => TransactionCount switch
    {
        0 => "Unused",
        1 => "1 transaction",
        _ => $"{TransactionCount} transactions",
    };

    /// <summary>The category's Schedule C line, described in plain words.</summary>
    public string ScheduleCLabel => ScheduleCLines.Describe(Model.ScheduleCLine);

    /// <summary>False when the category is reported nowhere.</summary>
    public bool IsOnScheduleC => Model.ScheduleCLine != ScheduleCLine.None;

    /// <summary>True when the row's delete button should be offered.</summary>
    public bool CanDelete => !Model.IsSystemDefault;

    /// <summary>True for the categories SyviNia seeds.</summary>
    public bool IsSystemDefault => Model.IsSystemDefault;
}
