/*
 * Backs the profit and loss page. It loads the transactions between From and To, computes a
 * ProfitAndLoss into Report, and fills the chart bars and category rows from it. It also exposes
 * formatted totals and a tax estimate at the rate typed by the user, and writes PDF or CSV exports
 * into the exports directory. Report is the state shared by the display properties and every
 * export. Exports only work once a load has finished, and they use the range the report was loaded
 * with, not the current dates.
 */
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

public sealed partial class ReportsViewModel : PageViewModelBase
{
    /// <summary>
    /// Used whenever TaxRateText does not parse or falls outside 0 to 100.
    /// </summary>
    private static readonly decimal DefaultTaxRatePercent = 25m;

    private readonly ITransactionService _transactions;
    private readonly ICompanyService _companies;
    private readonly IPdfExporter _pdf;
    private readonly ITransactionExporter _csv;
    private readonly IAppPaths _paths;
    private readonly CurrencyFormatter _currency;
    private readonly IClock _clock;

    public ReportsViewModel(
        ITransactionService transactions,
        ICompanyService companies,
        IPdfExporter pdf,
        ITransactionExporter csv,
        IAppPaths paths,
        CurrencyFormatter currency,
        IClock clock)
    {
        _transactions = transactions;
        _companies = companies;
        _pdf = pdf;
        _csv = csv;
        _paths = paths;
        _currency = currency;
        _clock = clock;
        // Nothing listens yet during construction. Invariant culture keeps the default text free
        // of culture-specific separators.
        TaxRateText = DefaultTaxRatePercent.ToString(System.Globalization.CultureInfo.InvariantCulture);

        MonthlyBars = new ObservableCollection<ChartBarViewModel>();
        IncomeRows = new ObservableCollection<CategoryRowViewModel>();
        ExpenseRows = new ObservableCollection<CategoryRowViewModel>();
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedFromDate))]
    public partial DateOnly From { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedToDate))]
    public partial DateOnly To { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EstimatedTaxDisplay))]
    [NotifyPropertyChangedFor(nameof(TaxRateWarning))]
    public partial string TaxRateText { get; set; }

    [ObservableProperty]
    public partial string? ExportMessage { get; set; }

    [ObservableProperty] public partial bool HasData { get; set; }

    public override string Title => "Profit & Loss";

    public override string Subtitle => $"{UsFormats.ShortMonthYear(From)} – {UsFormats.ShortMonthYear(To)}";

    public ObservableCollection<ChartBarViewModel> MonthlyBars { get; }

    public ObservableCollection<CategoryRowViewModel> IncomeRows { get; }

    public ObservableCollection<CategoryRowViewModel> ExpenseRows { get; }

    /// <summary>
    /// Null until the first load completes. The display properties below then fall back to zero.
    /// </summary>
    public ProfitAndLoss? Report { get; private set; }

    public string TotalIncomeDisplay => _currency.Format(Report?.TotalIncome ?? 0m);

    public string TotalExpensesDisplay => _currency.Format(Report?.TotalExpenses ?? 0m);

    public string NetProfitDisplay => _currency.Format(Report?.NetProfit ?? 0m);

    /// <summary>
    /// A net of exactly zero counts as profitable, as does having no report yet.
    /// </summary>
    public bool IsProfitable => (Report?.NetProfit ?? 0m) >= 0m;

    /// <summary>
    /// For example, "30" gives 30 and "150" gives the default 25.
    /// </summary>
    public decimal TaxRatePercent
    {
        get => TryParseTaxRate(out var rate) ? rate : DefaultTaxRatePercent;
    }

    public string? TaxRateWarning =>
        TryParseTaxRate(out _) ? null : $"Not a rate between 0 and 100 — using {DefaultTaxRatePercent:0.##}%.";

    public string EstimatedTaxDisplay =>
        _currency.Format(Report?.EstimatedTax(TaxRatePercent) ?? 0m);

    /// <summary>
    /// Converts between From and the DateTime a date picker binds to, using midnight. A null from a
    /// cleared picker is ignored, so From keeps its previous value.
    /// </summary>
    public DateTime? SelectedFromDate
    {
        get => From.ToDateTime(TimeOnly.MinValue);
        set
        {
            if (value is { } date)
            {
                From = DateOnly.FromDateTime(date);
            }
        }
    }

    public DateTime? SelectedToDate
    {
        get => To.ToDateTime(TimeOnly.MinValue);
        set
        {
            if (value is { } date)
            {
                To = DateOnly.FromDateTime(date);
            }
        }
    }

    /// <summary>
    /// The default range is set only before the first load, so returning to the page keeps whatever
    /// dates the user picked.
    /// </summary>
    public override void OnNavigatedTo()
    {
        if (Report is null)
        {
            // Six months ending with the current month. If today falls in August, From is the
            // first of March and To is the last day of August. Going to the next month and
            // stepping back one day handles month lengths.
            var currentMonth = new DateOnly(_clock.Today.Year, _clock.Today.Month, 1);
            From = currentMonth.AddMonths(-5);
            To = currentMonth.AddMonths(1).AddDays(-1);
        }

        // Not awaited, so Report can still be null when an export command runs. A failure is shown
        // in ErrorMessage.
        _ = RunGuardedAsync(() => LoadAsync(), "The report did not load.");
    }

    /// <summary>
    /// Report is assigned before the collections are rebuilt. Its dependent display properties are
    /// not observable, so they are raised by hand at the end.
    /// </summary>
    public async Task LoadAsync(CancellationToken cancellationToken = default)
    {
        var transactions = await _transactions.GetInRangeAsync(From, To, cancellationToken);
        var report = ProfitAndLoss.Calculate(transactions, From, To);
        Report = report;

        MonthlyBars.Clear();
        // Each month is passed as a label, its net value and a tooltip to Scale, which produces
        // the bars shown.
        foreach (var bar in ChartBarViewModel.Scale(report.Months.Select(month =>
                     (Label: month.Month.MonthAbbreviated(),
                      Value: month.Net,
                      Tooltip: $"{month.Month.MonthYear()}: {_currency.Format(month.Net)} net"))))
        {
            MonthlyBars.Add(bar);
        }

        Fill(IncomeRows, report.IncomeByCategory);
        Fill(ExpenseRows, report.ExpensesByCategory);

        // Depends on the transaction count, not on the totals, so a range whose entries cancel out
        // still counts as having data.
        HasData = transactions.Count > 0;
        // Cleared so a "Saved to" message from an earlier export does not stay next to a newly
        // loaded range.
        ExportMessage = null;

        OnPropertyChanged(nameof(Subtitle));
        OnPropertyChanged(nameof(TotalIncomeDisplay));
        OnPropertyChanged(nameof(TotalExpensesDisplay));
        OnPropertyChanged(nameof(NetProfitDisplay));
        OnPropertyChanged(nameof(IsProfitable));
        OnPropertyChanged(nameof(EstimatedTaxDisplay));
    }

    [RelayCommand]
    private Task RefreshAsync(CancellationToken cancellationToken) => LoadAsync(cancellationToken);

    /// <summary>
    /// Passes the effective TaxRatePercent, so an invalid entry exports with the default rate, as
    /// the warning says.
    /// </summary>
    [RelayCommand]
    private Task ExportProfitAndLossAsync(CancellationToken cancellationToken) =>
        ExportAsync("profit-and-loss", (report, company, stream) => _pdf.WriteProfitAndLoss(report, company, TaxRatePercent, stream), cancellationToken);

    [RelayCommand]
    private Task ExportCashFlowAsync(CancellationToken cancellationToken) =>
        ExportAsync("cash-flow", (report, company, stream) => _pdf.WriteCashFlow(report, company, stream), cancellationToken);

    [RelayCommand]
    private Task ExportCsvAsync(CancellationToken cancellationToken) =>
        RunGuardedAsync(async () =>
        {
            if (Report is not { } report)
            {
                ErrorMessage = "The report is still loading. Try again in a moment.";
                return;
            }

            _paths.EnsureCreated();
            // Named for the loaded report's range, which the dates may have moved away from since.
            var fileName = $"profit-and-loss-{report.From.ForFileName()}-to-{report.To.ForFileName()}.csv";
            var destination = Path.Combine(_paths.ExportsDirectory, fileName);
            await _csv.ExportProfitAndLossAsync(report, destination, cancellationToken);
            ExportMessage = $"Saved to {destination}";
        }, "The report could not be exported.");

    /// <summary>
    /// Shared PDF flow. It needs a loaded report and a saved company profile, names the file from
    /// the report's range, and lets write fill a new file stream. File.Create replaces any earlier
    /// export with the same name.
    /// </summary>
    private Task ExportAsync(string kind, Action<ProfitAndLoss, Company, Stream> write, CancellationToken cancellationToken) =>
        RunGuardedAsync(async () =>
        {
            if (Report is not { } report)
            {
                ExportMessage = null;
                ErrorMessage = "The report is still loading. Try again in a moment.";
                return;
            }

            var company = await _companies.GetAsync(cancellationToken);
            if (company is null)
            {
                // A missing profile goes through ExportMessage rather than ErrorMessage.
                ExportMessage = "Add your company profile in Settings before exporting.";
                return;
            }

            _paths.EnsureCreated();
            var fileName = $"{kind}-{report.From.ForFileName()}-to-{report.To.ForFileName()}.pdf";
            var destination = Path.Combine(_paths.ExportsDirectory, fileName);
            // The stream is disposed before the success message is set, so the message appears
            // only after the file is closed.
            await using (var stream = File.Create(destination))
            {
                write(report, company, stream);
            }

            ExportMessage = $"Saved to {destination}";
        }, "The report could not be exported.");

    /// <summary>
    /// Reuses the transaction editor's amount parsing, and both bounds are inclusive. "100" passes
    /// and "-1" fails. A value that parses but is out of range still lands in rate while returning
    /// false, so callers must check the result.
    /// </summary>
    private bool TryParseTaxRate(out decimal rate)
    {
        if (TransactionEditorViewModel.TryParseAmount(TaxRateText, out rate))
        {
            return rate is >= 0m and <= 100m;
        }

        return false;
    }

    /// <summary>
    /// Share is each amount divided by the largest, so the biggest row gets 1. Amounts of 200 and
    /// 50 give 1.0 and 0.25. An empty list skips Max, which throws on an empty sequence, and a zero
    /// maximum gives every row a share of 0 instead of dividing by zero.
    /// </summary>
    private void Fill(ObservableCollection<CategoryRowViewModel> target, IReadOnlyList<CategoryTotal> totals)
    {
        target.Clear();
        var max = totals.Count == 0 ? 0m : totals.Max(total => total.Amount);
        foreach (var total in totals)
        {
            target.Add(new CategoryRowViewModel(
                total.CategoryName,
                _currency.Format(total.Amount),
                max == 0m ? 0d : (double)(total.Amount / max)));
        }
    }
}

/// <summary>
/// Amount is already formatted currency text. Share is the row's fraction of the largest amount in
/// its list.
/// </summary>
public sealed record CategoryRowViewModel(string Name, string Amount, double Share);
