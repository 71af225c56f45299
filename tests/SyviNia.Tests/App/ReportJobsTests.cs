/*
 * Builds one set of books with known income, expenses and invoices, then drives the dashboard,
 * reports and taxes view models over it and checks the figures they show. Every test calls
 * OpenAsync first, gets the books with the clock's date, and disposes the books when it ends. The
 * two Avalonia tests put the view in a shown window so they can read the rendered TextBlocks
 * through Texts. The taxes test works on the view model alone. The money asserted throughout
 * follows from the seeded amounts: income 4,800, expenses 620, net 4,180.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Microsoft.EntityFrameworkCore;
using SyviNia.App.Composition;
using SyviNia.App.Controls;
using SyviNia.App.ViewModels.Pages;
using SyviNia.App.Views.Pages;
using SyviNia.Core.Abstractions;
using SyviNia.Core.Models;
using SyviNia.Core.Services;
using SyviNia.Data;
using SyviNia.Tests.Data;

namespace SyviNia.Tests.App;

/// <summary>The dashboard, the reports and the tax pages, on books made here.</summary>
public sealed class ReportJobsTests
{
    /// <summary>
    /// This month: 3,800 in (Sales), 500 rent, 120 with no category; the paid invoice books 1,000 more.
    /// Invoices: one overdue (WI, 5%), one due in three days (CA, 7.25%), one paid, one draft (which counts as owed).
    /// </summary>
    private static async Task<(Books Books, DateOnly Today)> OpenAsync()
    {
        var books = await Books.OpenAsync(ServiceRegistration.BuildServiceProvider);
        // Due dates below are set relative to the clock's today, so the overdue and due-soon cases
        // hold on whatever day the test runs.
        var today = books.Get<IClock>().Today;
        await books.Get<ICompanyService>().SaveAsync(new Company { LegalName = "Birch Studio LLC", DisplayName = "Birch Studio" });
        var categories = await books.Get<ICategoryService>().GetAllAsync();
        // Single throws if no category, or more than one, has the name, so the test stops at once
        // if the seeded categories change.
        int Category(string name) => categories.Single(category => category.Name == name).Id;
        // Every transaction and every issue date sits on the first of the current month, so all of
        // them count as this month on any day.
        var month = new DateOnly(today.Year, today.Month, 1);
        var transactions = books.Get<ITransactionService>();
        await transactions.AddRangeAsync(
        [
            new() { Date = month, Description = "Retainer", Amount = 3000m, Type = EntryType.Income, CategoryId = Category("Sales") },
            new() { Date = month, Description = "Studio rent", Amount = 500m, Type = EntryType.Expense, CategoryId = Category("Rent") },
            new() { Date = month, Description = "Mystery charge", Amount = 120m, Type = EntryType.Expense },
            new() { Date = month, Description = "Workshop", Amount = 800m, Type = EntryType.Income, CategoryId = Category("Sales") },
        ]);

        var clients = books.Get<IClientService>();
        var wisconsin = await clients.AddAsync(new Client { Name = "Acme", State = "WI" });
        var california = await clients.AddAsync(new Client { Name = "Zephyr", State = "CA" });
        var invoices = books.Get<IInvoiceService>();
        async Task<Invoice> Add(string number, Client client, decimal rate, DateOnly due, InvoiceStatus status)
        {
            // Tax is 10 × rate, which equals rate percent of the single 1,000 line: 5% gives 50
            // and 7.25% gives 72.50, so the totals are 1,050 and 1,072.50.
            var invoice = new Invoice { Number = number, ClientId = client.Id, IssueDate = month, DueDate = due, Status = status, TaxRatePercent = rate, TaxState = client.State, Tax = 10m * rate };
            invoice.LineItems.Add(new InvoiceLineItem { Description = "Work", Quantity = 1, UnitPrice = 1000m });
            return await invoices.AddAsync(invoice);
        }

        // Sent and due two days ago, this is the one overdue invoice, at 1,050.
        await Add("1001", wisconsin, 5m, today.AddDays(-2), InvoiceStatus.Sent);
        // Due in three days, inside the week that the dashboard's due-soon label covers.
        await Add("1002", california, 7.25m, today.AddDays(3), InvoiceStatus.Sent);
        // The draft is due in ten days, so it adds to what is owed (1,050 + 1,072.50 + 1,050 =
        // 3,172.50) but not to overdue or due soon.
        await Add("1003", wisconsin, 5m, today.AddDays(10), InvoiceStatus.Draft);
        // A rate of 0 means no tax, so paying it books exactly its 1,000 line, and paying on the
        // first keeps that income in this month.
        var paid = await Add("1004", california, 0m, today.AddDays(20), InvoiceStatus.Sent);
        await invoices.MarkAsPaidAsync(paid.Id, month);
        return (books, today);
    }

    /// <summary>The page's view in a shown window, so a test reads what the user sees.</summary>
    private static Window Show(Control view)
    {
        var window = new Window { Content = view };
        // Showing the window creates and attaches the view's visuals, which GetVisualDescendants
        // in Texts needs in order to find anything.
        window.Show();
        return window;
    }

    /// <summary>
    /// Walks every visual below the given one; callers narrow the TextBlocks by DataContext or by
    /// text.
    /// </summary>
    private static IEnumerable<TextBlock> Texts(Visual visual) => visual.GetVisualDescendants().OfType<TextBlock>();

    [AvaloniaFact]
    public async Task The_dashboard_shows_the_month_what_is_owed_and_the_next_deadline_and_follows_changes()
    {
        var (books, today) = await OpenAsync();
        // A deconstruction cannot be declared with await using, so the books are bound to a
        // discard here and disposed at the end of the test.
        await using var _ = books;
        var dashboard = books.Get<DashboardViewModel>();
        var window = Show(new DashboardView { DataContext = dashboard });
        await dashboard.LoadAsync();
        // Forces a layout pass after loading, so the recent-activity rows exist as TextBlocks
        // before the loop below looks for them.
        window.UpdateLayout();

        // 4,800 is the 3,800 in Sales plus the 1,000 booked by the paid invoice; 620 is the 500
        // rent plus the 120 charge with no category.
        Assert.Equal(("$4,800.00", "$620.00", "$4,180.00"), (dashboard.IncomeDisplay, dashboard.ExpensesDisplay, dashboard.NetDisplay));
        // Outstanding includes the draft, while overdue and due soon each hold one invoice, 1,050
        // and 1,072.50.
        Assert.Equal(("$3,172.50", "$1,050.00", "1 invoice past due", "$1,072.50 due within a week"),
            (dashboard.OutstandingDisplay, dashboard.OverdueDisplay, dashboard.OverdueLabel, dashboard.DueSoonLabel));
        Assert.Equal(12, dashboard.CashFlowBars.Count);
        // A share of 1 for Rent means the 120 with no category is not in TopExpenses; that charge
        // shows up in the uncategorised label instead.
        Assert.Equal(("Rent", 1d), (dashboard.TopExpenses[0].CategoryName, dashboard.TopExpenses[0].Share));
        Assert.StartsWith("1 transaction this year", dashboard.UncategorisedLabel);
        // The next deadline falls on the 15th of some month, and its distance is only bounded
        // because it depends on the day the test runs.
        Assert.Equal(15, dashboard.Summary!.NextTaxDeadline.Day);
        Assert.InRange(dashboard.Summary.DaysToTaxDeadline, 0, 122);
        foreach (var row in dashboard.RecentActivity)
        {
            // Single requires exactly one rendered TextBlock bound to this row and showing its
            // amount; its brush must match the row's sign.
            var amount = Texts(window).Single(text => ReferenceEquals(text.DataContext, row) && text.Text == row.Amount);
            Assert.Equal(window.FindResource(row.IsPositive ? "PositiveBrush" : "NegativeBrush"), amount.Foreground);
        }

        // Both signs must occur, or the colour loop above would check only one brush.
        Assert.Contains(dashboard.RecentActivity, row => row.IsPositive);
        Assert.Contains(dashboard.RecentActivity, row => !row.IsPositive);

        string? opened = null;
        dashboard.NavigationRequested += (_, page) => opened = page;
        // The event fires during Execute, so the page name is already set when the assertion runs.
        dashboard.GoCommand.Execute("Taxes");
        Assert.Equal("Taxes", opened);

        // A 1,380 expense dated today lands in this month, and once reloaded it takes net from
        // 4,180 to 2,800.
        await books.Get<ITransactionService>().AddAsync(new Transaction { Date = today, Description = "Laptop", Amount = 1380m, Type = EntryType.Expense });
        await dashboard.LoadAsync();
        Assert.Equal("$2,800.00", dashboard.NetDisplay);
        window.Close();
    }

    [AvaloniaFact]
    public async Task Reports_total_the_range_estimate_the_tax_and_export_pdfs_and_csv()
    {
        var (books, _) = await OpenAsync();
        await using var __ = books;
        var reports = books.Get<ReportsViewModel>();
        var window = Show(new ReportsView { DataContext = reports });
        reports.OnNavigatedTo();
        await reports.LoadAsync();

        // Six monthly bars, and the chart renders one TextBlock per bar, so the two counts must
        // agree.
        Assert.Equal(6, reports.MonthlyBars.Count);
        var chart = window.GetVisualDescendants().OfType<BarChart>().Single();
        Assert.Equal(6, Texts(chart).Count());
        // The estimate starts at 1,045, which is 25% of the 4,180 net profit.
        Assert.Equal(("$4,800.00", "$620.00", "$4,180.00", "$1,045.00"),
            (reports.TotalIncomeDisplay, reports.TotalExpensesDisplay, reports.NetProfitDisplay, reports.EstimatedTaxDisplay));
        Assert.Equal(["Rent", "Uncategorised"], reports.ExpenseRows.Select(row => row.Name));
        // A rate of 150 raises a warning and leaves the estimate at its last valid value.
        reports.TaxRateText = "150";
        Assert.NotNull(reports.TaxRateWarning);
        Assert.Equal("$1,045.00", reports.EstimatedTaxDisplay);
        // At 30% the estimate becomes 4,180 × 0.30 = 1,254, and the PDF export below names that
        // rate.
        reports.TaxRateText = "30";
        Assert.Equal("$1,254.00", reports.EstimatedTaxDisplay);

        await reports.ExportProfitAndLossCommand.ExecuteAsync(null);
        // ExportMessage is "Saved to " followed by the path, so slicing off that prefix gives the
        // file that was written.
        var pdf = reports.ExportMessage!["Saved to ".Length..];
        Assert.StartsWith(books.Get<IAppPaths>().ExportsDirectory, pdf);
        Assert.Contains("Estimated tax (30%)", FileTests.PdfText(pdf));
        await reports.ExportCashFlowCommand.ExecuteAsync(null);
        Assert.Contains("Net movement", FileTests.PdfText(reports.ExportMessage!["Saved to ".Length..]));
        await reports.ExportCsvCommand.ExecuteAsync(null);
        // The CSV writes net profit with an empty middle column and no thousands separator.
        Assert.Contains("Net profit,,4180.00", await File.ReadAllLinesAsync(reports.ExportMessage!["Saved to ".Length..]));
        // Dates moved without Update: the file is named for the range it holds.
        var saved = reports.ExportMessage;
        reports.SelectedFromDate = new DateTime(2020, 1, 1);
        await reports.ExportCsvCommand.ExecuteAsync(null);
        Assert.Equal(saved, reports.ExportMessage);

        // A new range redraws the chart the page refills.
        (reports.SelectedFromDate, reports.SelectedToDate) = (new DateTime(2026, 1, 1), new DateTime(2026, 3, 31));
        // RefreshCommand reloads for the new range, and the chart found earlier is the same
        // control, so its labels change in place.
        await reports.RefreshCommand.ExecuteAsync(null);
        // The layout pass lets the chart rebuild its labels before they are read; a three-month
        // range yields three month names.
        window.UpdateLayout();
        Assert.Equal(["Jan", "Feb", "Mar"], Texts(chart).Select(text => text.Text));
        window.Close();
    }

    [Fact]
    public async Task Taxes_lay_out_schedule_c_sales_tax_by_state_and_the_quarterly_payments()
    {
        var (books, today) = await OpenAsync();
        await using var _ = books;
        // No window is shown here; only the view model's properties and commands are read.
        var taxes = books.Get<TaxesViewModel>();
        taxes.OnNavigatedTo();
        await taxes.LoadAsync();

        Assert.Contains(today.Year, taxes.AvailableYears);
        Assert.Equal(("$4,800.00", "$620.00", "$4,180.00"), (taxes.GrossReceiptsDisplay, taxes.TotalExpensesDisplay, taxes.NetProfitDisplay));
        // Two Schedule C lines carry expenses in these books, compared by line number in this
        // order.
        Assert.Equal(["20b", "27a"], taxes.ScheduleCRows.Select(row => row.Number));
        // The 120 charge with no category is named in the unassigned text, so it does not vanish
        // from the worksheet.
        Assert.Contains("Uncategorised", taxes.UnassignedExpensesText);
        // Rows are ordered by state code. WI shows 50, not 100, so the draft's tax is left out of
        // tax charged; CA's 72.50 comes from 1002 alone because 1004 has no tax.
        Assert.Equal([("CA", "$72.50"), ("WI", "$50.00")], taxes.SalesTaxRows.Select(row => (row.StateCode, row.TaxCharged)));

        var fourth = taxes.Quarters.Single(quarter => quarter.Quarter == 4);
        // Recording with no amount entered fails with an error message and records nothing.
        await taxes.RecordPaymentCommand.ExecuteAsync(fourth);
        Assert.Contains("Enter what you actually sent", taxes.ErrorMessage);
        fourth.AmountText = "300";
        await taxes.RecordPaymentCommand.ExecuteAsync(fourth);
        // The year estimate is 1,045 (25% of 4,180), and 1,045 − 300 paid leaves 745.
        Assert.Equal(("$1,045.00", "$300.00", "$745.00"), (taxes.EstimatedForYearDisplay, taxes.PaidSoFarDisplay, taxes.StillToPayDisplay));
        taxes.SetAsideRateText = "20";
        // At a 20% set-aside the estimate is 836, so 836 − 300 = 536 is still to pay.
        Assert.Equal("$536.00", taxes.StillToPayDisplay);
        await taxes.ClearPaymentCommand.ExecuteAsync(taxes.Quarters.Single(quarter => quarter.Quarter == 4));
        Assert.Equal("$0.00", taxes.PaidSoFarDisplay);

        await taxes.ExportScheduleCCommand.ExecuteAsync(null);
        var text = FileTests.PdfText(taxes.ExportMessage!["Saved to ".Length..]);
        Assert.Contains("SCHEDULE C WORKSHEET", text);
        Assert.Contains("Uncategorised", text);

        // The first quarter of the previous year is past its deadline whatever today is.
        taxes.Year = today.Year - 1;
        await taxes.LoadAsync();
        Assert.True(taxes.Quarters.Single(quarter => quarter.Quarter == 1).IsOverdue);

        // A year whose payments cannot be read says so.
        await using (var context = await books.Get<IDbContextFactory<SyviNiaDbContext>>().CreateDbContextAsync())
        {
            // Renaming the payments table under the context makes any later read of payments fail.
            await context.Database.ExecuteSqlRawAsync("ALTER TABLE EstimatedTaxPayments RENAME TO EstimatedTaxPaymentsAway");
        }

        // No error is shown yet, so an error seen below must come from the next load.
        Assert.Null(taxes.ErrorMessage);
        // Setting Year alone starts a reload that nobody awaits, so the test polls for the error
        // message.
        taxes.Year = today.Year - 2;
        await Eventually.TrueAsync(() => taxes.ErrorMessage is not null);
        Assert.StartsWith("The tax year did not load.", taxes.ErrorMessage);
    }
}
