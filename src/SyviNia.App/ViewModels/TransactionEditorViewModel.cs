using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviNia.Core;
using SyviNia.Core.Models;

namespace SyviNia.App.ViewModels;

/// <summary>
/// The form for one transaction, new or edited. Its member names are the ones the Transactions
/// page's code-built form binds.
/// </summary>
public sealed partial class TransactionEditorViewModel : ViewModelBase
{
    private readonly IReadOnlyList<Category> _categories;
    private readonly Transaction? _editing;

    private DateOnly _date;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsFormValid))]
    private string _filterDescription;

    [ObservableProperty]
    private EntryType _selectedTransactionTypeFilter;

    /// <summary>Null means the transaction has no category.</summary>
    [ObservableProperty]
    private Category? _selectedCategoryFilter;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(AmountError)), NotifyPropertyChangedFor(nameof(IsFormValid))]
    private string _filterAmountText;

    public TransactionEditorViewModel(IReadOnlyList<Category> categories, DateOnly today, Transaction? editing)
    {
        _categories = categories;
        _editing = editing;
        _date = editing?.Date ?? today;
        _filterDescription = editing?.Description ?? string.Empty;
        _filterAmountText = editing is null ? string.Empty : editing.Amount.ToString("0.00", UsFormats.Culture);
        _selectedTransactionTypeFilter = editing?.Type ?? EntryType.Expense;
        RefreshCategories();
        SelectedCategoryFilter = FilterCategories.FirstOrDefault(category => category.Id == editing?.CategoryId);
    }

    public event EventHandler<Transaction>? Saved;

    public event EventHandler? Cancelled;

    public string CurrentViewName => _editing is null ? "New transaction" : "Edit transaction";

    public string SaveButtonText => _editing is null ? "Add transaction" : "Save changes";

    /// <summary>A cleared date box keeps the date the form had, as the invoice editor does.</summary>
    public DateTime? FilterDate
    {
        get => _date.ToDateTime(TimeOnly.MinValue);
        set { if (value is { } date) { SetProperty(ref _date, DateOnly.FromDateTime(date)); } }
    }

    public IReadOnlyList<EntryType> TransactionTypes { get; } = [EntryType.Expense, EntryType.Income];

    /// <summary>The categories of the chosen type.</summary>
    public ObservableCollection<Category> FilterCategories { get; } = [];

    public string? AmountError =>
        TryParseAmount(FilterAmountText, out var amount) && amount >= 0m ? null : "Enter an amount like 42.50.";

    public bool IsFormValid => AmountError is null && !string.IsNullOrWhiteSpace(FilterDescription);

    /// <summary>Reads a typed amount: an optional dollar sign and grouping commas, in the US culture.</summary>
    public static bool TryParseAmount(string? text, out decimal amount)
    {
        var cleaned = (text ?? string.Empty).Replace("$", string.Empty, StringComparison.Ordinal).Trim();
        return decimal.TryParse(cleaned, NumberStyles.Number, UsFormats.Culture, out amount);
    }

    partial void OnSelectedTransactionTypeFilterChanged(EntryType value)
    {
        var selected = SelectedCategoryFilter;
        RefreshCategories();
        SelectedCategoryFilter = selected?.Type == value ? FilterCategories.FirstOrDefault(c => c.Id == selected.Id) : null;
    }

    private void RefreshCategories()
    {
        FilterCategories.Clear();
        foreach (var category in _categories.Where(category => category.Type == SelectedTransactionTypeFilter))
        {
            FilterCategories.Add(category);
        }
    }

    [RelayCommand]
    private void Save()
    {
        if (!IsFormValid || !TryParseAmount(FilterAmountText, out var amount))
        {
            return;
        }

        // An edit changes the loaded transaction, so it keeps its id and source.
        var transaction = _editing ?? new Transaction { Description = string.Empty, Source = TransactionSource.Manual };
        transaction.Date = _date;
        transaction.Description = FilterDescription.Trim();
        transaction.Type = SelectedTransactionTypeFilter;
        transaction.Amount = amount;
        transaction.CategoryId = SelectedCategoryFilter?.Id;
        // The category is named by its id; a stale navigation object would be saved as well.
        transaction.Category = null;
        Saved?.Invoke(this, transaction);
    }

    [RelayCommand]
    private void Cancel() => Cancelled?.Invoke(this, EventArgs.Empty);
}
