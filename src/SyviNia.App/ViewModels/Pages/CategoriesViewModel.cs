using System.Collections.ObjectModel;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviNia.Core.Models;
using SyviNia.Core.Services;

namespace SyviNia.App.ViewModels.Pages;

/// <summary>
/// The categories list — every income and expense category, with its use count and its
/// Schedule C line, and the editor dialog that adds and edits them. Seeded categories cannot be
/// deleted.
/// </summary>
public sealed partial class CategoriesViewModel : PageViewModelBase
{
    private readonly ICategoryService _categories;
    private readonly ITransactionService _transactions;

    /// <summary>A category being added or edited, or <see langword="null"/> when none is open.</summary>
    [ObservableProperty] private CategoryEditorViewModel? _editor;

    /// <summary>A category awaiting delete confirmation, or <see langword="null"/>.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DeleteConfirmationText))]
    private CategoryListRowViewModel? _pendingDelete;

    /// <summary>True while the list is being loaded.</summary>
    [ObservableProperty] private bool _isLoading;

    /// <inheritdoc />
    public CategoriesViewModel(ICategoryService categories, ITransactionService transactions)
    {
        _categories = categories;
        _transactions = transactions;
        IncomeRows = new ObservableCollection<CategoryListRowViewModel>();
        ExpenseRows = new ObservableCollection<CategoryListRowViewModel>();
    }

    /// <inheritdoc />
    public override string Title => "Categories";

    /// <inheritdoc />
    public override string Subtitle =>
        "What each expense is called, and which Schedule C line it is reported on.";

    /// <summary>The income categories, in display order.</summary>
    public ObservableCollection<CategoryListRowViewModel> IncomeRows { get; }

    /// <summary>The expense categories, in display order.</summary>
    public ObservableCollection<CategoryListRowViewModel> ExpenseRows { get; }

    /// <summary>
    /// True when there is nothing to show. Presenters observe this instead of combining the two
    /// lists' counts themselves.
    /// </summary>
    public bool IsEmpty => IncomeRows.Count == 0 && ExpenseRows.Count == 0 && !IsLoading;

    /// <summary>The confirmation dialog's message for the pending delete, or null.</summary>
    public string? DeleteConfirmationText => PendingDelete is null
        ? null
        : PendingDelete.TransactionCount == 0
            ? $"Delete \"{PendingDelete.Name}\"? Nothing is filed under it."
            : $"Delete \"{PendingDelete.Name}\"? Its {PendingDelete.TransactionCount} transaction"
              + $"{(PendingDelete.TransactionCount == 1 ? string.Empty : "s")} stay in your books, "
              + "with no category until you file them somewhere else.";

    /// <inheritdoc />
    public override void OnNavigatedTo() => _ = RunGuardedAsync(() => LoadAsync(), "Categories did not load.");

    /// <summary>Loads the categories and their use counts.</summary>
    public async Task LoadAsync(CancellationToken cancellationToken = default)
    {
        IsLoading = true;
        try
        {
            var all = await _categories.GetAllAsync(cancellationToken);
            // Transactions with no category are left out, so the counts cover only filed
            // transactions. The result maps a category id to its count: three transactions on id 7
            // give 7 → 3.
            var usage = (await _transactions.GetAllAsync(cancellationToken))
                .Where(transaction => transaction.CategoryId is not null)
                .GroupBy(transaction => transaction.CategoryId!.Value)
                .ToDictionary(group => group.Key, group => group.Count());

            IncomeRows.Clear();
            ExpenseRows.Clear();
            // The rows are sorted by name, ignoring case, so "bank fees" comes before "Software"
            // whatever order the service returns.
            foreach (var category in all.OrderBy(category => category.Name, StringComparer.OrdinalIgnoreCase))
            {
                // A category with no transactions is not in the map, so it gets 0 and shows as
                // "Unused".
                var row = new CategoryListRowViewModel(category, usage.GetValueOrDefault(category.Id));
                // Any type other than Income goes into the expense list.
                if (category.Type == EntryType.Income) { IncomeRows.Add(row); }
                else { ExpenseRows.Add(row); }
            }
        }
        finally
        {
            IsLoading = false;
            // IsEmpty is computed, and IsLoading's own change notice does not raise it, so it is
            // raised here. Because this is in the finally block, it is refreshed even when loading
            // throws.
            OnPropertyChanged(nameof(IsEmpty));
        }
    }

    [RelayCommand]
    private void NewCategory() => Editor = OpenEditor(editing: null);

    [RelayCommand]
    private void Edit(CategoryListRowViewModel row) => Editor = OpenEditor(row.Model);

    [RelayCommand]
    private void RequestDelete(CategoryListRowViewModel row) => PendingDelete = row;

    [RelayCommand]
    private void CancelDelete() => PendingDelete = null;

    [RelayCommand]
    private Task ConfirmDeleteAsync(CancellationToken cancellationToken) =>
        RunGuardedAsync(async () =>
        {
            if (PendingDelete is null) { return; }
            await _categories.DeleteAsync(PendingDelete.Id, cancellationToken);
            // This is reached only when the delete succeeds. If the delete throws, PendingDelete
            // keeps its row.
            PendingDelete = null;
            await LoadAsync(cancellationToken);
        }, "The category could not be deleted.");

    private CategoryEditorViewModel OpenEditor(Category? editing)
    {
        // Opening the editor dismisses any pending delete confirmation, so only one dialog is
        // active.
        PendingDelete = null;
        var editor = new CategoryEditorViewModel(editing);
        editor.Saved += (_, category) => RunGuardedAsync(async () =>
        {
            // An id of 0 marks a category that has not been stored yet.
            if (category.Id == 0) { await _categories.AddAsync(category); }
            else { await _categories.UpdateAsync(category); }
            // The editor is cleared only after a successful save, so a failed save leaves it in
            // place.
            Editor = null;
            await LoadAsync();
        }, "The category could not be saved.");
        editor.Cancelled += (_, _) => Editor = null;
        return editor;
    }
}
