using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviNia.App.Services;
using SyviNia.Core;
using SyviNia.Core.Abstractions;
using SyviNia.Core.Models;
using SyviNia.Core.Reporting;
using SyviNia.Core.Services;

namespace SyviNia.App.ViewModels.Pages;

/// <summary>Taxes: the Schedule C worksheet, state sales tax, and quarterly estimates.</summary>
public sealed partial class TaxesViewModel(
    ITransactionService transactions,
    IInvoiceService invoices,
    IEstimatedTaxService estimatedTax,
    ICompanyService companies,
    IPdfExporter pdf,
    IAppPaths paths,
    CurrencyFormatter currency,
    IClock clock) : PageViewModelBase
{
    private readonly ITransactionService _transactions = transactions;
    private readonly IInvoiceService _invoices = invoices;
    private readonly IEstimatedTaxService _estimatedTax = estimatedTax;
    private readonly ICompanyService _companies = companies;
    private readonly IPdfExporter _pdf = pdf;
    private readonly IAppPaths _paths = paths;
    private readonly CurrencyFormatter _currency = currency;
    private readonly IClock _clock = clock;

    /// <summary>
    /// Serves both as the initial text of the rate box and as the fallback whenever that text does
    /// not parse or lies outside 0–100.
    /// </summary>
    private static readonly decimal DefaultSetAsideRatePercent = 25m;

    /// <inheritdoc />
    public override string Title => "Taxes";

    /// <inheritdoc />
    public override string Subtitle => $"Tax year {Year.ToString(UsFormats.Culture)}";

    /// <summary>The year being worked.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Subtitle))]
    public partial int Year { get; set; }

    /// <summary>The years that can be picked.</summary>
    public IReadOnlyList<int> AvailableYears { get; private set; } = Array.Empty<int>();

    /// <summary>The flat rate the estimate is set aside at, 25%. Editable, not hidden.</summary>
    /// <remarks>
    /// Exposed as a string deliberately: a rate is something you type, and binding it
    /// straight to a <see cref="decimal"/> would make a mid-typed "2." unparseable the
    /// instant it is entered. <see cref="TryParseSetAsideRate"/> validates here with
    /// <see cref="TransactionEditorViewModel.TryParseAmount"/>.
    /// </remarks>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SetAsideRateWarning))]
    public partial string SetAsideRateText { get; set; } =
        DefaultSetAsideRatePercent.ToString("0.##", UsFormats.Culture);

    /// <summary>The filed result for <see cref="Year"/>. Null before the first load.</summary>
    public ScheduleCWorksheet? Worksheet { get; private set; }

    /// <summary>Collected tax by state for <see cref="Year"/>.</summary>
    public SalesTaxReport? SalesTax { get; private set; }

    /// <summary>The Schedule C expense lines, one row per line.</summary>
    public ObservableCollection<ScheduleCRowViewModel> ScheduleCRows { get; } = [];

    /// <summary>The sales tax to report, one row per state collected in.</summary>
    public ObservableCollection<StateSalesTaxRowViewModel> SalesTaxRows { get; } = [];

    /// <summary>The four quarterly rows.</summary>
    public ObservableCollection<QuarterRowViewModel> Quarters { get; } = [];

    /// <summary>Set after a successful export. Null otherwise.</summary>
    [ObservableProperty]
    public partial string? ExportMessage { get; set; }

    /// <summary>True while the year is loading. Default false.</summary>
    [ObservableProperty]
    public partial bool IsLoading { get; set; }

    /// <summary>Gross receipts for the year, e.g. "$60,000.00".</summary>
    public string GrossReceiptsDisplay => _currency.Format(Worksheet?.GrossReceipts ?? 0m);

    /// <summary>Total deductible expenses, e.g. "$10,540.00".</summary>
    public string TotalExpensesDisplay => _currency.Format(Worksheet?.TotalExpenses ?? 0m);

    /// <summary>Net profit (positive) or net loss (negative), formatted.</summary>
    public string NetProfitDisplay => _currency.Format(Worksheet?.NetProfitOrLoss ?? 0m);

    /// <summary>True if the year was profitable, false only on a loss.</summary>
    public bool IsProfitable => (Worksheet?.NetProfitOrLoss ?? 0m) >= 0m;

    /// <summary>Total sales tax collected this year, e.g. "$4,250.00".</summary>
    public string SalesTaxTotalDisplay => _currency.Format(SalesTax?.TotalCollected ?? 0m);

    /// <summary>True if any sales tax was collected this year, false when none was.</summary>
    public bool HasSalesTax => SalesTaxRows.Count > 0;

    /// <summary>True if the worksheet has an expense that needed a fallback line, false if everything was filed cleanly.</summary>
    public bool HasUnassignedExpenses => Worksheet?.HasUnassignedExpenses ?? false;

    /// <summary>The "filed under Other expenses" warning, naming the categories. Empty when clean.</summary>
    public string UnassignedExpensesText
    {
        get
        {
            // Worksheet is null until the first load finishes.
            if (Worksheet is null || !Worksheet.HasUnassignedExpenses)
            {
                return string.Empty;
            }

            // The category names are listed in the order the worksheet gives them.
            var names = string.Join(", ", Worksheet.UnassignedExpenses.Select(total => total.CategoryName));
            return $"Filed under Other expenses because their category names no Schedule C line: {names}.";
        }
    }

    /// <summary>The rate used, as a percentage (25 = 25%). Falls back to 25 while the text does not parse.</summary>
    public decimal SetAsideRatePercent =>
        TryParseSetAsideRate(out var rate) ? rate : DefaultSetAsideRatePercent;

    /// <summary>Why the typed rate is being ignored in favour of 25%, or null when it could be used as typed.</summary>
    public string? SetAsideRateWarning =>
        TryParseSetAsideRate(out _)
            ? null
            : $"Not a rate between 0 and 100 — using {DefaultSetAsideRatePercent:0.##}%.";

    /// <summary>
    /// The whole year's estimate: <see cref="SetAsideRatePercent"/> of net profit.
    /// </summary>
    /// <remarks>
    /// Zero on a loss rather than negative — there is nothing to set aside.
    /// </remarks>
    public decimal EstimatedForYear => Worksheet is { NetProfitOrLoss: > 0m } worksheet
        ? decimal.Round(worksheet.NetProfitOrLoss * SetAsideRatePercent / 100m, 2, MidpointRounding.AwayFromZero)
        : 0m;

    /// <summary>See <see cref="EstimatedForYear"/>, formatted.</summary>
    public string EstimatedForYearDisplay => _currency.Format(EstimatedForYear);

    /// <summary>The sum of what has been recorded as paid.</summary>
    public string PaidSoFarDisplay => _currency.Format(Quarters.Sum(quarter => quarter.AmountPaidValue));

    /// <summary>What is left: the estimate minus what has been paid, never negative.</summary>
    public string StillToPayDisplay => _currency.Format(
        Math.Max(0m, EstimatedForYear - Quarters.Sum(quarter => quarter.AmountPaidValue)));

    /// <summary>Loads the year the first time the page is shown.</summary>
    public override void OnNavigatedTo()
    {
        // Year is 0 only until it is first set, so later visits keep the year that was picked.
        if (Year == 0)
        {
            Year = _clock.Today.Year;
        }

        _ = RunGuardedAsync(() => LoadAsync(), "The tax year did not load.");
    }

    /// <summary>Reloads the year from the services.</summary>
    public async Task LoadAsync(CancellationToken cancellationToken = default)
    {
        IsLoading = true;

        try
        {
            // Covers a direct call, such as Refresh, before the page was ever shown; the
            // assignment also raises OnYearChanged, which starts its own load.
            if (Year == 0)
            {
                Year = _clock.Today.Year;
            }

            var all = await _transactions.GetAllAsync(cancellationToken);

            // The union of years present in the ledger and the current year, so the
            // picker always offers the current year even before anything is recorded in it.
            var years = new List<int>();
            // The current year is appended so the list is never empty, even for an empty ledger.
            // Distinct removes repeats, and the descending order puts the newest year first.
            years.AddRange(all.Select(transaction => transaction.Date.Year)
                .Append(_clock.Today.Year)
                .Distinct()
                .OrderByDescending(year => year));

            AvailableYears = [.. years];

            Worksheet = ScheduleCWorksheet.Calculate(all, Year);
            // Cleared before refilling so rows from the previously shown year do not linger.
            ScheduleCRows.Clear();
            foreach (var line in Worksheet.ExpenseLines)
            {
                ScheduleCRows.Add(new ScheduleCRowViewModel(line.Number, line.Label, _currency.Format(line.Amount)));
            }

            IReadOnlyList<Invoice> allInvoices = await _invoices.GetAllAsync(cancellationToken);
            // Both bounds cover the whole calendar year, from the first to the last day.
            SalesTax = SalesTaxReport.Calculate(allInvoices, new DateOnly(Year, 1, 1), new DateOnly(Year, 12, 31));
            SalesTaxRows.Clear();
            foreach (var line in SalesTax.ByState)
            {
                SalesTaxRows.Add(new StateSalesTaxRowViewModel(
                    line.StateCode,
                    line.StateName,
                    _currency.Format(line.TaxableAmount),
                    _currency.Format(line.TaxCharged),
                    line.InvoiceCount));
            }

            var payments = await _estimatedTax.GetYearAsync(Year, cancellationToken);
            Quarters.Clear();
            foreach (var payment in payments)
            {
                Quarters.Add(new QuarterRowViewModel(payment, _clock.Today, _currency));
            }

            // A reload drops the "Saved to" note, so it is never shown against a different year or
            // after a payment change.
            ExportMessage = null;
            // Raised only after Worksheet, SalesTax and all three collections are refilled,
            // because the derived properties read them; raising earlier would show a mix of the
            // old and new year.
            RaiseTotals();
        }
        finally
        {
            // Runs even when a service throws or the load is cancelled, so the loading state
            // cannot stay on.
            IsLoading = false;
        }
    }

    /// <summary>Re-reads the year from the services.</summary>
    [RelayCommand]
    private Task RefreshAsync(CancellationToken cancellationToken) => LoadAsync(cancellationToken);

    /// <summary>
    /// Records what was paid on a quarter, then reloads the year.
    /// </summary>
    [RelayCommand]
    private Task RecordPaymentAsync(QuarterRowViewModel row) => RunGuardedAsync(async () =>
    {
        // Zero and negative amounts are refused, as well as text that does not parse.
        if (!TransactionEditorViewModel.TryParseAmount(row.AmountText, out var amount) || amount <= 0m)
        {
            ErrorMessage = $"Enter what you actually sent for {row.Label} before marking it paid.";
            return;
        }

        await _estimatedTax.RecordPaymentAsync(Year, row.Quarter, amount, _clock.Today, null);
        // Reloading rebuilds the quarter rows and totals from what the service now holds.
        await LoadAsync();
    }, "The payment could not be recorded.");

    /// <summary>
    /// Clears a recorded payment, then reloads the year.
    /// </summary>
    [RelayCommand]
    private Task ClearPaymentAsync(QuarterRowViewModel row) => RunGuardedAsync(async () =>
    {
        await _estimatedTax.ClearPaymentAsync(Year, row.Quarter);
        await LoadAsync();
    }, "The payment could not be cleared.");

    [RelayCommand]
    private Task ExportScheduleCAsync(CancellationToken cancellationToken) => RunGuardedAsync(async () =>
    {
        // Cleared first so a failed export does not leave an earlier path on screen.
        ExportMessage = null;

        if (Worksheet is null)
        {
            ErrorMessage = "The worksheet is still loading. Try again in a moment.";
            return;
        }

        var company = await _companies.GetAsync(cancellationToken);
        if (company is null)
        {
            ErrorMessage = "Add your company profile in Settings before exporting.";
            return;
        }

        // File.Create does not create missing folders, so the exports folder must exist first.
        _paths.EnsureCreated();
        // There is one file per year, and File.Create overwrites an earlier export of the same
        // year.
        var destination = Path.Combine(_paths.ExportsDirectory, $"schedule-c-worksheet-{Year.ToString(UsFormats.Culture)}.pdf");
        await using var stream = File.Create(destination);
        _pdf.WriteScheduleC(Worksheet, company, stream);
        // Reached only after the write returns; the stream is disposed when the lambda ends.
        ExportMessage = $"Saved to {destination}";
    }, "The worksheet could not be exported.");

    /// <summary>
    /// Parses the set-aside rate as a 0-100 percentage; false when it is not a rate:
    /// not numeric, negative, or over 100.
    /// </summary>
    /// <remarks>
    /// When this returns false, <see cref="SetAsideRatePercent"/> falls back to 25 and
    /// <see cref="SetAsideRateWarning"/> says so — but what is typed in the box is left
    /// alone, so correcting it back into range brings the estimate back.
    /// </remarks>
    private bool TryParseSetAsideRate(out decimal rate) =>
        TransactionEditorViewModel.TryParseAmount(SetAsideRateText, out rate) && rate is >= 0m and <= 100m;

    /// <summary>
    /// Raises every year-derived property, so one load updates them all together.
    /// </summary>
    private void RaiseTotals()
    {
        OnPropertyChanged(nameof(GrossReceiptsDisplay));
        OnPropertyChanged(nameof(TotalExpensesDisplay));
        OnPropertyChanged(nameof(NetProfitDisplay));
        OnPropertyChanged(nameof(IsProfitable));
        OnPropertyChanged(nameof(SalesTaxTotalDisplay));
        // HasSalesTax counts SalesTaxRows, so it is only correct once the rows have been rebuilt.
        OnPropertyChanged(nameof(HasSalesTax));
        OnPropertyChanged(nameof(HasUnassignedExpenses));
        OnPropertyChanged(nameof(UnassignedExpensesText));
        OnPropertyChanged(nameof(EstimatedForYear));
        OnPropertyChanged(nameof(EstimatedForYearDisplay));
        OnPropertyChanged(nameof(PaidSoFarDisplay));
        OnPropertyChanged(nameof(StillToPayDisplay));
        // AvailableYears has a plain private setter with no notification of its own, so this is
        // the only place the picker learns the list changed.
        OnPropertyChanged(nameof(AvailableYears));
    }

    /// <summary>
    /// Setting Year, including the defaulting in OnNavigatedTo and LoadAsync, starts a fresh load
    /// that is not awaited, so each change of year reloads every section; a failure is shown in
    /// ErrorMessage.
    /// </summary>
    partial void OnYearChanged(int value) => _ = RunGuardedAsync(() => LoadAsync(), "The tax year did not load.");

    /// <summary>
    /// The estimate and the remaining amount follow the rate as it is typed. For example, a rate of
    /// 25 on a profit of 100.10 gives 25.025, which rounds away from zero to 25.03.
    /// </summary>
    partial void OnSetAsideRateTextChanged(string value) => RaiseTotals();
}
