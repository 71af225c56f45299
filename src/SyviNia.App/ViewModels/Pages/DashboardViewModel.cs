/*
 * Loads every transaction and invoice, has DashboardSummary.Calculate derive the dashboard figures
 * for today, and rebuilds three observable collections from the result. The display and label
 * properties have no backing fields and read Summary each time they are read, so LoadAsync raises
 * PropertyChanged for each of them by hand after replacing Summary. A new property that reads
 * Summary needs its own notification there, or it will keep showing stale text. Before the first
 * load Summary is null, and every property falls back to zero, an empty string or a neutral
 * message. Go passes a page name on to NavigationRequested subscribers.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviNia.App.Services;
using SyviNia.Core;
using SyviNia.Core.Abstractions;
using SyviNia.Core.Reporting;
using SyviNia.Core.Services;

namespace SyviNia.App.ViewModels.Pages;

/// <summary>
/// Drives the home dashboard. It asks the services for a fresh <see cref="DashboardSummary"/>
/// every time, so what is on screen is always worked out from the records rather than
/// remembered.
/// </summary>
public sealed partial class DashboardViewModel : PageViewModelBase
{
    private readonly ITransactionService _transactions;
    private readonly IInvoiceService _invoices;
    private readonly CurrencyFormatter _currency;
    private readonly IClock _clock;

    /// <summary>
    /// The toolkit generates the public HasData property from this field. LoadAsync sets it to true
    /// when there is at least one transaction or invoice.
    /// </summary>
    [ObservableProperty] private bool hasData;

    public DashboardViewModel(
        ITransactionService transactions,
        IInvoiceService invoices,
        CurrencyFormatter currency,
        IClock clock)
    {
        _transactions = transactions;
        _invoices = invoices;
        _currency = currency;
        _clock = clock;
    }

    public override string Title => "Dashboard";

    /// <summary>
    /// This depends on the clock rather than on Summary, but LoadAsync still raises its change
    /// notification so the month shown stays current.
    /// </summary>
    public override string Subtitle => UsFormats.MonthYear(_clock.Today);

    public ObservableCollection<ChartBarViewModel> CashFlowBars { get; } = [];

    public ObservableCollection<ActivityRowViewModel> RecentActivity { get; } = [];

    public ObservableCollection<ExpenseShareViewModel> TopExpenses { get; } = [];

    public DashboardSummary? Summary { get; private set; }

    public string IncomeDisplay => _currency.Format(Summary?.IncomeThisMonth ?? 0m);

    public string ExpensesDisplay => _currency.Format(Summary?.ExpensesThisMonth ?? 0m);

    public string NetDisplay => _currency.Format(Summary?.NetThisMonth ?? 0m);

    /// <summary>
    /// A net of exactly zero counts as positive.
    /// </summary>
    public bool IsNetPositive => (Summary?.NetThisMonth ?? 0m) >= 0m;

    public string OutstandingDisplay => _currency.Format(Summary?.Outstanding ?? 0m);

    public string OverdueDisplay => _currency.Format(Summary?.Overdue ?? 0m);

    public bool HasOverdue => (Summary?.OverdueCount ?? 0) > 0;

    public string OverdueLabel
    {
        get
        {
            // Summary is read once into a local, so the null check and the later reads use the
            // same instance even if LoadAsync replaces Summary in between.
            var summary = Summary;
            if (summary is null || summary.OverdueCount <= 0)
            {
                return "Nothing overdue";
            }

            // An OverdueCount of 1 gives "1 invoice past due", and 3 gives "3 invoices past due".
            var plural = summary.OverdueCount == 1 ? string.Empty : "s";
            return $"{summary.OverdueCount} invoice{plural} past due";
        }
    }

    public string DueSoonLabel
    {
        get
        {
            var summary = Summary;
            return summary is null || summary.DueSoon <= 0m
                ? "Nothing due this week"
                : _currency.Format(summary.DueSoon) + " due within a week";
        }
    }

    public string IncomeYearDisplay => _currency.Format(Summary?.IncomeYearToDate ?? 0m);

    public string ExpensesYearDisplay => _currency.Format(Summary?.ExpensesYearToDate ?? 0m);

    public string NetYearDisplay => _currency.Format(Summary?.NetYearToDate ?? 0m);

    public bool IsYearPositive => (Summary?.NetYearToDate ?? 0m) >= 0m;

    public string YearLabel => $"{_clock.Today.Year} so far";

    public bool HasUncategorised => (Summary?.UncategorisedCount ?? 0) > 0;

    public string UncategorisedLabel
    {
        get
        {
            var summary = Summary;
            if (summary is null || summary.UncategorisedCount <= 0)
            {
                return "Everything this year is categorised.";
            }

            var plural = summary.UncategorisedCount == 1 ? string.Empty : "s";
            return $"{summary.UncategorisedCount} transaction{plural} this year have no category — they will land under "
                + "\"other\" at tax time.";
        }
    }

    public string TaxDeadlineDisplay => Summary is null ? string.Empty : UsFormats.Medium(Summary.NextTaxDeadline);

    public string TaxDeadlineLabel
    {
        get
        {
            var summary = Summary;
            if (summary is null) return string.Empty;

            var days = summary.DaysToTaxDeadline;
            // A value of 0 reads "today" and 1 reads "tomorrow". Any other value is written out,
            // so 5 gives "in 5 days".
            var when = days switch
            {
                0 => "today",
                1 => "tomorrow",
                _ => $"in {days} days",
            };
            return $"Q{summary.NextTaxQuarter} estimated tax is due {when}";
        }
    }

    /// <summary>
    /// This is true at 14 days or fewer, including the due day itself.
    /// </summary>
    public bool IsTaxDeadlineClose => Summary is not null && Summary.DaysToTaxDeadline <= 14;

    /// <summary>
    /// This reads the collection rather than Summary, so it is only correct once LoadAsync has
    /// refilled TopExpenses.
    /// </summary>
    public bool HasTopExpenses => TopExpenses.Count > 0;

    /// <summary>Raised when a "Go" button on the dashboard is pressed.</summary>
    public event EventHandler<string>? NavigationRequested;

    /// <summary>
    /// The load is not awaited, so navigation does not wait for it. The page shows its previous or
    /// empty values until the load finishes, and a failure in ErrorMessage.
    /// </summary>
    public override void OnNavigatedTo() => _ = RunGuardedAsync(() => LoadAsync(), "The dashboard did not load.");

    public async Task LoadAsync(CancellationToken cancellationToken = default)
    {
        // The two fetches run one after the other, and both observe the same cancellation token.
        var allTransactions = await _transactions.GetAllAsync(cancellationToken);
        var allInvoices = await _invoices.GetAllAsync(cancellationToken);

        var summary = DashboardSummary.Calculate(allTransactions, allInvoices, _clock.Today, 6);
        // Summary is replaced before the collections are rebuilt, but bound text only refreshes
        // when the notifications at the end of this method are raised.
        Summary = summary;

        CashFlowBars.Clear();
        // Each month becomes a tuple of a short label, its net amount and a tooltip such as the
        // month and year followed by the formatted net, and Scale turns these tuples into bars.
        foreach (var bar in ChartBarViewModel.Scale(summary.CashFlow.Select(month =>
            (
                Label: UsFormats.MonthAbbreviated(month.Month),
                month.Net,
                Tooltip: $"{UsFormats.MonthYear(month.Month)}: {_currency.Format(month.Net)} net"
            ))))
        {
            CashFlowBars.Add(bar);
        }

        RecentActivity.Clear();
        foreach (var entry in summary.RecentActivity)
        {
            RecentActivity.Add(new ActivityRowViewModel(
                entry.Title,
                entry.Detail,
                _currency.FormatSigned(entry.Amount),
                entry.IsPositive));
        }

        TopExpenses.Clear();
        // Each share is measured against the first entry's amount. If that amount is 400 and
        // another category's is 100, the share is 0.25. When the first amount is zero or negative,
        // every share is 0, which also avoids dividing by zero.
        var biggest = summary.TopExpenses.Count > 0 ? summary.TopExpenses[0].Amount : 0m;
        foreach (var category in summary.TopExpenses)
        {
            TopExpenses.Add(new ExpenseShareViewModel(
                category.CategoryName,
                _currency.Format(category.Amount),
                biggest <= 0m ? 0 : (double)(category.Amount / biggest)));
        }

        HasData = allTransactions.Count > 0 || allInvoices.Count > 0;

        // One notification is raised per computed property. Leaving one out keeps that binding on
        // its old value.
        OnPropertyChanged(nameof(Subtitle));
        OnPropertyChanged(nameof(IncomeDisplay));
        OnPropertyChanged(nameof(ExpensesDisplay));
        OnPropertyChanged(nameof(NetDisplay));
        OnPropertyChanged(nameof(IsNetPositive));
        OnPropertyChanged(nameof(OutstandingDisplay));
        OnPropertyChanged(nameof(OverdueDisplay));
        OnPropertyChanged(nameof(HasOverdue));
        OnPropertyChanged(nameof(OverdueLabel));
        OnPropertyChanged(nameof(DueSoonLabel));
        OnPropertyChanged(nameof(IncomeYearDisplay));
        OnPropertyChanged(nameof(ExpensesYearDisplay));
        OnPropertyChanged(nameof(NetYearDisplay));
        OnPropertyChanged(nameof(IsYearPositive));
        OnPropertyChanged(nameof(YearLabel));
        OnPropertyChanged(nameof(HasUncategorised));
        OnPropertyChanged(nameof(UncategorisedLabel));
        OnPropertyChanged(nameof(TaxDeadlineDisplay));
        OnPropertyChanged(nameof(TaxDeadlineLabel));
        OnPropertyChanged(nameof(IsTaxDeadlineClose));
        OnPropertyChanged(nameof(HasTopExpenses));
    }

    [RelayCommand]
    private void Go(string page)
    {
        // If nothing has subscribed to NavigationRequested, pressing the button does nothing.
        NavigationRequested?.Invoke(this, page);
    }
}

/// <summary>
/// The amount is already a signed, formatted string by the time it reaches this record, and
/// IsPositive is carried through from the summary entry.
/// </summary>
public sealed record ActivityRowViewModel(string Title, string Detail, string Amount, bool IsPositive);

/// <summary>
/// Share is a fraction of the first listed category's amount, as computed in LoadAsync.
/// </summary>
public sealed record ExpenseShareViewModel(string CategoryName, string Amount, double Share);
