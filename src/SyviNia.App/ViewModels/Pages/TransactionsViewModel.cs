/*
 * Backs the transactions page. It keeps every loaded transaction in an in-memory list and rebuilds
 * the visible rows and their totals from that list whenever a filter or sort property changes.
 * LoadAsync fetches transactions, import batches and categories, then filters. Each save,
 * confirmed delete or finished import goes back through LoadAsync, so rows always come from the
 * service rather than from local edits. Editor, Import and PendingDelete each hold at most one
 * open surface, and opening an editor or an import clears a pending delete. Computed properties
 * are announced by hand after filtering and loading.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviNia.App.Services;
using SyviNia.Core.Abstractions;
using SyviNia.Core.Filtering;
using SyviNia.Core.Models;
using SyviNia.Core.Services;

namespace SyviNia.App.ViewModels.Pages;

[SuppressMessage(
    "Maintainability",
    "CA1506:Avoid excessive class coupling",
    Justification = "This is the Transactions screen's use-case layer: load, filter, inline-edit, delete with confirmation, import a statement and export the filtered rows. Splitting it further would only scatter one screen's workflow across classes.")]
public sealed partial class TransactionsViewModel(
    ITransactionService transactions,
    ICategoryService categories,
    ICsvBankStatementReader csvReader,
    ICsvImportBatchService importBatches,
    ITransactionExporter exporter,
    IAppPaths paths,
    CurrencyFormatter currency,
    IClock clock) : PageViewModelBase
{
    private readonly ITransactionService _transactions = transactions;
    private readonly ICategoryService _categories = categories;
    private readonly ICsvBankStatementReader _csvReader = csvReader;
    private readonly ICsvImportBatchService _importBatches = importBatches;
    private readonly ITransactionExporter _exporter = exporter;
    private readonly IAppPaths _paths = paths;
    private readonly CurrencyFormatter _currency = currency;
    private readonly IClock _clock = clock;

    /// <summary>
    /// The full, unfiltered set from the last LoadAsync. It is replaced wholesale, never edited in
    /// place, and both ApplyFilter and the CSV export filter this same list.
    /// </summary>
    private readonly List<Transaction> _all = [];

    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private RangeOption _range = RangeOption.All[0];

    [ObservableProperty]
    private DateOnly _customFrom = clock.Today.AddMonths(-1);

    [ObservableProperty]
    private DateOnly _customTo = clock.Today;

    [ObservableProperty]
    private TypeOption _selectedType = TypeOption.All[0];

    [ObservableProperty]
    private CategoryOption _selectedCategory = CategoryOption.Any;

    [ObservableProperty]
    private SortOption _sort = SortOption.All[0];

    [ObservableProperty]
    private TransactionEditorViewModel? _editor;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DeleteConfirmationText))]
    private TransactionRowViewModel? _pendingDelete;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private CsvImportViewModel? _import;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(LatestImportLabel))]
    private CsvImportBatch? _latestImport;

    [ObservableProperty]
    private string? _statusMessage;

    public override string Title => "Transactions";

    public ObservableCollection<TransactionRowViewModel> Rows { get; } = [];

    public ObservableCollection<CategoryOption> CategoryOptions { get; } = [CategoryOption.Any];

    public IReadOnlyList<TypeOption> TypeOptions => TypeOption.All;

    public IReadOnlyList<RangeOption> RangeOptions => RangeOption.All;

    public IReadOnlyList<SortOption> SortOptions => SortOption.All;

    /// <summary>
    /// Adapts the DateOnly property for a picker that works in nullable DateTime. The getter gives
    /// midnight of that day, and a null from a cleared picker is ignored, so the previous date
    /// stays. Assigning CustomFrom reaches ApplyFilter through OnCustomFromChanged.
    /// </summary>
    public DateTime? SelectedCustomFrom
    {
        get => CustomFrom.ToDateTime(TimeOnly.MinValue);
        set
        {
            if (value is { } date)
            {
                CustomFrom = DateOnly.FromDateTime(date);
            }
        }
    }

    /// <summary>
    /// Same adapter as SelectedCustomFrom, for the end of the custom range.
    /// </summary>
    public DateTime? SelectedCustomTo
    {
        get => CustomTo.ToDateTime(TimeOnly.MinValue);
        set
        {
            if (value is { } date)
            {
                CustomTo = DateOnly.FromDateTime(date);
            }
        }
    }

    /// <summary>
    /// Depends on Range, so OnRangeChanged raises its change notification.
    /// </summary>
    public bool IsCustomRange => Range.Preset == DateRangePreset.Custom;

    /// <summary>
    /// Builds a fresh filter from the current selections on each read and asks it whether it
    /// narrows the set.
    /// </summary>
    public bool HasActiveFilters => CurrentFilter().IsNarrowing;

    /// <summary>
    /// IsEmpty and IsFilteredToNothing both need no rows and no load in progress. They differ only
    /// in whether a filter narrows, so the view can tell an empty ledger from a filter that hides
    /// everything.
    /// </summary>
    public bool IsEmpty => Rows.Count == 0 && !IsLoading && !HasActiveFilters;

    public bool IsFilteredToNothing => Rows.Count == 0 && !IsLoading && HasActiveFilters;

    public bool HasRows => Rows.Count > 0;

    public string FilteredCountLabel
    {
        get
        {
            // The counts differ only when the filter hides something. For example, 3 visible rows
            // out of 10 give "3 of 10 transactions". With nothing hidden, one row gives "1
            // transaction" and ten give "10 transactions".
            if (Totals.Count != _all.Count)
            {
                return $"{Totals.Count} of {_all.Count} transactions";
            }

            return $"{Totals.Count} transaction{(Totals.Count == 1 ? string.Empty : "s")}";
        }
    }

    public string FilteredIncomeDisplay => _currency.Format(Totals.Income);

    public string FilteredExpensesDisplay => _currency.Format(Totals.Expenses);

    public string FilteredNetDisplay => _currency.Format(Totals.Net);

    /// <summary>
    /// A net of exactly zero counts as positive.
    /// </summary>
    public bool IsFilteredNetPositive => Totals.Net >= 0m;

    /// <summary>
    /// Prefers the bank account label and falls back to the source file name when that label is
    /// null.
    /// </summary>
    public string? LatestImportLabel => LatestImport is not null
        ? $"Imported from {LatestImport.BankAccountLabel ?? LatestImport.SourceFileName}"
        : null;

    public string? DeleteConfirmationText => PendingDelete is not null
        ? $"Delete \"{PendingDelete.Description}\"? This cannot be undone."
        : null;

    /// <summary>
    /// Net/Income/Expenses for the filtered set — the "summarise rows according to
    /// selected range" requirement (§7.3). Computed once per filter application.
    /// </summary>
    private FilteredTotals Totals { get; set; } = new(0, 0m, 0m);

    public override void OnNavigatedTo()
    {
        // Fire-and-forget is acceptable for a data-loading refresh triggered by
        // navigation; the UI guards against partial state with IsLoading, and a failure is shown
        // in ErrorMessage.
        _ = RunGuardedAsync(() => LoadAsync(), "Transactions did not load.");
    }

    /// <summary>
    /// Order matters here. _all is replaced and the category options rebuilt before ApplyFilter, so
    /// the rows are filtered against the restored category choice. Exceptions propagate to the
    /// caller; OnNavigatedTo wraps this in RunGuardedAsync.
    /// </summary>
    public async Task LoadAsync(CancellationToken cancellationToken = default)
    {
        IsLoading = true;
        try
        {
            var loaded = await _transactions.GetAllAsync(cancellationToken);
            var imports = await _importBatches.GetAllAsync(cancellationToken);
            // Takes the first batch the service returns as the latest import, or null when there
            // are none.
            LatestImport = imports.FirstOrDefault();

            _all.Clear();
            _all.AddRange(loaded);
            await RefreshCategoryOptionsAsync(cancellationToken);
            ApplyFilter();
        }
        finally
        {
            // Runs even when a fetch throws, so the page never stays in the loading state. IsEmpty
            // and IsFilteredToNothing read IsLoading, so they are re-announced after it flips.
            IsLoading = false;

            OnPropertyChanged(nameof(IsEmpty));
            OnPropertyChanged(nameof(IsFilteredToNothing));
        }
    }

    /// <summary>
    /// Opens the CSV import surface (§8.4 reserved Import CSV action). When the
    /// user confirms, <see cref="LoadAsync"/> runs so the imported rows — and their
    /// coverage counts on a later summary view — are immediately current.
    /// </summary>
    public async Task StartImportAsync(string path, Stream contents, CancellationToken cancellationToken = default)
    {
        // Closing the other surfaces first means only the import surface is open.
        PendingDelete = null;
        Editor = null;

        // A new import view-model is built per call. Its Cancelled handler just closes it, while
        // Imported also closes it and then reloads so the new rows appear.
        var import = new CsvImportViewModel(_csvReader, _transactions, _importBatches, _currency, _clock);
        import.Cancelled += (_, _) => Import = null;
        import.Imported += async (_, _) =>
        {
            Import = null;
            await LoadAsync();
        };

        await import.LoadFileAsync(path, contents, cancellationToken);
        // Import is assigned only after the file loads, so a read failure propagates with no
        // half-loaded import surface shown.
        Import = import;
    }

    /// <summary>
    /// Preset ranges are resolved against the clock's today on every call, so a relative preset
    /// moves with the day. Custom uses CustomFrom and CustomTo as they are.
    /// </summary>
    public TransactionFilter CurrentFilter()
    {
        DateOnly? from;
        DateOnly? to;
        if (Range.Preset == DateRangePreset.Custom)
        {
            from = CustomFrom;
            to = CustomTo;
        }
        else
        {
            (from, to) = DateRange.Resolve(Range.Preset, _clock.Today);
        }

        return new TransactionFilter
        {
            Search = SearchText,
            From = from,
            To = to,
            Type = SelectedType.Type,
            CategoryId = SelectedCategory.CategoryId,
            UncategorisedOnly = SelectedCategory.IsUncategorised,
            Sort = Sort.Sort,
        };
    }

    // ------------------------------------------------------------------ commands

    [RelayCommand]
    private void ClearFilters()
    {
        // Each assignment that changes a value already filters through its change handler. The
        // final ApplyFilter ensures a refresh even when every value was already at its default.
        // CustomFrom and CustomTo are left alone, so choosing Custom again shows the last dates.
        SearchText = string.Empty;
        Range = RangeOption.All[0];
        SelectedType = TypeOption.All[0];
        SelectedCategory = CategoryOption.Any;
        Sort = SortOption.All[0];
        ApplyFilter();
    }

    /// <summary>
    /// Exports exactly the rows the user is looking at — the active filter and sort
    /// applied — never the full ledger. Exporting "all visible" is the Transactions
    /// screen's reserved CSV action (§8.4) and the point of §9's export story.
    /// </summary>
    [RelayCommand]
    private Task ExportCsvAsync(CancellationToken cancellationToken) => RunGuardedAsync(async () =>
    {
        var filter = CurrentFilter();
        // Uses the same filter and the same _all as ApplyFilter, so the file matches the rows on
        // screen.
        var rows = filter.Apply(_all);

        // The name carries only today's date, so every export on the same day targets the same
        // path.
        var filePath = Path.Combine(
            _paths.ExportsDirectory,
            $"transactions-{_clock.Today:yyyy-MM-dd}.csv");

        await _exporter.ExportAsync(rows, filePath, cancellationToken);

        // This message lasts until the next ApplyFilter, which clears it.
        StatusMessage = $"Exported {rows.Count} transaction{(rows.Count == 1 ? string.Empty : "s")} to {filePath}";
    }, "The export could not be written.");

    [RelayCommand]
    private async Task NewTransactionAsync(CancellationToken cancellationToken)
    {
        // A null model opens the editor for a new transaction.
        Editor = await OpenEditorAsync(editing: null, cancellationToken);
    }

    [RelayCommand]
    private async Task EditAsync(TransactionRowViewModel row)
    {
        // Uses the original model: the editor also needs the row's current CategoryId
        // (the row view-model only exposes the display name).
        Editor = await OpenEditorAsync(row.Model, CancellationToken.None);
    }

    [RelayCommand]
    private void RequestDelete(TransactionRowViewModel row) => PendingDelete = row;

    [RelayCommand]
    private void CancelDelete() => PendingDelete = null;

    [RelayCommand]
    private async Task ConfirmDeleteAsync(CancellationToken cancellationToken)
    {
        // Guards against the command running with no row awaiting confirmation.
        if (PendingDelete is null)
        {
            return;
        }

        // Execute Delete only runs from the explicit "Yes, delete" action — callers
        // never confirm for the user.
        await _transactions.DeleteAsync(PendingDelete.Id, cancellationToken);
        // Reached only after DeleteAsync succeeds. If it throws, the confirmation stays up and no
        // reload happens.
        PendingDelete = null;
        await LoadAsync(cancellationToken);
    }

    // ------------------------------------------------------------------ filtering

    partial void OnSearchTextChanged(string value) => ApplyFilter();

    partial void OnRangeChanged(RangeOption value)
    {
        // IsCustomRange is computed from Range, so the view needs this notification to show or
        // hide the custom date pickers.
        OnPropertyChanged(nameof(IsCustomRange));
        ApplyFilter();
    }

    partial void OnCustomFromChanged(DateOnly value) => ApplyFilter();

    partial void OnCustomToChanged(DateOnly value) => ApplyFilter();

    partial void OnSelectedTypeChanged(TypeOption value) => ApplyFilter();

    partial void OnSelectedCategoryChanged(CategoryOption value)
    {
        // The picker clears its choice while the options are refilled; RefreshCategoryOptionsAsync
        // puts one back, and that one filters.
        if (value is not null)
        {
            ApplyFilter();
        }
    }

    partial void OnSortChanged(SortOption value) => ApplyFilter();

    /// <summary>
    /// The core of the screen. Rows are rebuilt from scratch from the filtered list, and the totals
    /// are taken from that same list, so the summary and the rows always agree.
    /// </summary>
    private void ApplyFilter()
    {
        var filter = CurrentFilter();
        var filtered = filter.Apply(_all);

        Rows.Clear();
        foreach (var transaction in filtered)
        {
            Rows.Add(new TransactionRowViewModel(transaction, _currency));
        }

        Totals = FilteredTotals.Of(filtered);

        // A fresh filter/sort application clears any stale status: the summary is
        // fully derived from (_all, filter, sort), so leaving an old "Exported…" or
        // error message up would misrepresent current state.
        StatusMessage = null;

        // These getters are all computed from Rows, Totals or the filter, so nothing announces
        // them except these calls.
        OnPropertyChanged(nameof(HasRows));
        OnPropertyChanged(nameof(IsEmpty));
        OnPropertyChanged(nameof(IsFilteredToNothing));
        OnPropertyChanged(nameof(HasActiveFilters));
        OnPropertyChanged(nameof(FilteredCountLabel));
        OnPropertyChanged(nameof(FilteredIncomeDisplay));
        OnPropertyChanged(nameof(FilteredExpensesDisplay));
        OnPropertyChanged(nameof(FilteredNetDisplay));
        OnPropertyChanged(nameof(IsFilteredNetPositive));
    }

    private async Task RefreshCategoryOptionsAsync(CancellationToken cancellationToken)
    {
        // The current choice is captured before Clear, because clearing the options can leave the
        // picker's selection null.
        var selectedId = SelectedCategory.CategoryId;
        var wasUncategorised = SelectedCategory.IsUncategorised;

        CategoryOptions.Clear();
        CategoryOptions.Add(CategoryOption.Any);
        CategoryOptions.Add(CategoryOption.Uncategorised);
        foreach (var category in await _categories.GetAllAsync(cancellationToken))
        {
            // Real categories follow the two built-in entries in the order the service returns
            // them.
            CategoryOptions.Add(new CategoryOption(category.Name, category.Id, false));
        }

        // A deleted category simply disappears from the options; fall back to "Any"
        // rather than leaving the filter pointed at a nonexistent id.
        SelectedCategory = CategoryOptions.FirstOrDefault(option =>
            option.CategoryId == selectedId && option.IsUncategorised == wasUncategorised)
            ?? CategoryOption.Any;
    }

    /// <summary>
    /// Categories are fetched fresh each time an editor opens, so categories added elsewhere show
    /// up in its picker.
    /// </summary>
    private async Task<TransactionEditorViewModel> OpenEditorAsync(Transaction? editing, CancellationToken cancellationToken)
    {
        PendingDelete = null;

        var editor = new TransactionEditorViewModel(await _categories.GetAllAsync(cancellationToken), _clock.Today, editing);
        // A failed save is reported in ErrorMessage and leaves the editor open.
        editor.Saved += (_, transaction) => _ = RunGuardedAsync(async () =>
        {
            // An Id of 0 marks a transaction not yet stored, so it is added; any other Id updates
            // the existing record.
            if (transaction.Id == 0)
            {
                await _transactions.AddAsync(transaction);
            }
            else
            {
                await _transactions.UpdateAsync(transaction);
            }

            // The editor closes only after the add or update succeeds. The reload then rebuilds
            // _all, the rows and the totals.
            Editor = null;
            await LoadAsync();
        }, "The transaction could not be saved.");
        // Cancelling closes the editor without saving or reloading.
        editor.Cancelled += (_, _) => Editor = null;

        return editor;
    }
}
