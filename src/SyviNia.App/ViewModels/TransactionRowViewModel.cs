using SyviNia.App.Services;
using SyviNia.Core;
using SyviNia.Core.Models;

namespace SyviNia.App.ViewModels;

/// <summary>One transaction as a list row shows it.</summary>
public sealed class TransactionRowViewModel(Transaction transaction, CurrencyFormatter currency)
{
    public Transaction Model { get; } = transaction;

    public int Id => Model.Id;

    public string Description => Model.Description;

    public string Date => Model.Date.Medium();

    public string CategoryName => Model.Category?.Name ?? "Uncategorised";

    /// <summary>The amount with its sign, so an expense reads as money out.</summary>
    public string Amount => currency.FormatSigned(Model.SignedAmount);

    public bool IsIncome => Model.Type == EntryType.Income;
}
