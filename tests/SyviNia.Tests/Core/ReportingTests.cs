using SyviNia.Core;
using SyviNia.Core.Models;
using SyviNia.Core.Reporting;

namespace SyviNia.Tests.Core;

public sealed class ReportingTests
{
    private static readonly Category Software = new() { Id = 1, Name = "Software", Type = EntryType.Expense, ScheduleCLine = ScheduleCLine.Supplies };
    private static readonly Category Gifts = new() { Id = 2, Name = "Gifts", Type = EntryType.Expense };

    private static Transaction Entry(string date, decimal amount, EntryType type, Category? category = null) => new()
    {
        Date = DateOnly.Parse(date),
        Description = "x",
        Amount = amount,
        Type = type,
        Category = category,
        CategoryId = category?.Id,
    };

    [Fact]
    public void ProfitAndLoss_counts_the_period_by_category_and_month_and_taxes_no_loss()
    {
        // The period starts mid-January and ends in March, so the April income is not counted.
        var report = ProfitAndLoss.Calculate(
        [
            Entry("2026-01-15", 1000m, EntryType.Income),
            Entry("2026-03-02", 200m, EntryType.Expense, Software),
            Entry("2026-04-01", 999m, EntryType.Income),
        ], new DateOnly(2026, 1, 10), new DateOnly(2026, 3, 31));

        Assert.Equal(1000m, report.TotalIncome);
        // 1,000 of income minus 200 of expenses gives 800.
        Assert.Equal(800m, report.NetProfit);
        Assert.Equal("Uncategorised", report.IncomeByCategory.Single().CategoryName);
        // Months run from the period's first month, even though the period starts mid-month.
        Assert.Equal(["Jan", "Feb", "Mar"], report.Months.Select(m => m.Month.MonthAbbreviated()));
        // 25 percent of 800 is 200.
        Assert.Equal(200m, report.EstimatedTax(25m));

        var loss = ProfitAndLoss.Calculate([Entry("2026-01-15", 50m, EntryType.Expense)], new DateOnly(2026, 1, 1), new DateOnly(2026, 1, 31));
        // A loss gives a tax of 0, not a negative amount.
        Assert.Equal(0m, loss.EstimatedTax(25m));
    }

    [Fact]
    public void Dashboard_sorts_open_invoices_and_finds_the_deadline_across_the_year_end()
    {
        var today = new DateOnly(2026, 12, 20);
        Invoice Open(string due, decimal total, InvoiceStatus status = InvoiceStatus.Sent) =>
            new() { Number = due, IssueDate = today.AddDays(-40), DueDate = DateOnly.Parse(due), Total = total, Status = status };

        var summary = DashboardSummary.Calculate(
            [Entry("2026-12-01", 300m, EntryType.Income), Entry("2026-12-02", 100m, EntryType.Expense)],
            [Open("2026-12-01", 100m), Open("2026-12-20", 40m), Open("2026-12-27", 5m), Open("2027-02-01", 7m), Open("2026-11-01", 999m, InvoiceStatus.Paid)],
            today);

        // This month: 300 income minus 100 expenses gives 200.
        Assert.Equal(200m, summary.NetThisMonth);
        // Open invoices sum to 100 + 40 + 5 + 7 = 152. The paid one is left out.
        Assert.Equal(152m, summary.Outstanding);
        // Only the invoice due before today is overdue. The one due today is not.
        Assert.Equal(100m, summary.Overdue);
        Assert.Equal(1, summary.OverdueCount);
        // The invoices due today and within the week make 40 + 5 = 45. The one due weeks later is
        // not counted.
        Assert.Equal(45m, summary.DueSoon);
        // Neither entry has a category, so both count as uncategorised.
        Assert.Equal(2, summary.UncategorisedCount);
        Assert.Equal(new DateOnly(2027, 1, 15), summary.NextTaxDeadline);
        Assert.Equal(4, summary.NextTaxQuarter);
        // The quarter-4 deadline falls in the next year, 26 days on: 11 days left in December plus
        // 15.
        Assert.Equal(26, summary.DaysToTaxDeadline);
    }

    [Fact]
    public void ScheduleC_puts_an_unmapped_expense_on_other_expenses_and_names_it()
    {
        var worksheet = ScheduleCWorksheet.Calculate(
        [
            Entry("2026-02-01", 500m, EntryType.Income),
            Entry("2026-02-02", 30m, EntryType.Expense, Software),
            Entry("2026-02-03", 20m, EntryType.Expense, Gifts),
            Entry("2025-02-03", 20m, EntryType.Expense, Gifts),
        ], 2026);

        Assert.Equal(["22", "27a"], worksheet.ExpenseLines.Select(line => line.Number));
        Assert.Equal(20m, worksheet.ExpenseLines.Single(line => line.Line == ScheduleCLine.OtherExpenses).Amount);
        Assert.Equal("Gifts", worksheet.UnassignedExpenses.Single().CategoryName);
        // 500 of income minus 30 and 20 of expenses gives 450.
        Assert.Equal(450m, worksheet.NetProfitOrLoss);
    }

    [Fact]
    public void SalesTax_leaves_out_drafts_and_untaxed_invoices()
    {
        var day = new DateOnly(2026, 5, 1);
        Invoice Issued(string state, decimal tax, InvoiceStatus status) =>
            new() { Number = state, IssueDate = day, Subtotal = 100m, Tax = tax, TaxState = state, Status = status };

        var report = SalesTaxReport.Calculate(
            [Issued("WI", 5m, InvoiceStatus.Sent), Issued("WI", 5m, InvoiceStatus.Paid), Issued("CA", 7m, InvoiceStatus.Draft), Issued("OR", 0m, InvoiceStatus.Sent)],
            new DateOnly(2026, 1, 1), new DateOnly(2026, 12, 31));

        var wisconsin = Assert.Single(report.ByState);
        // The draft and the untaxed invoice are left out, so only Wisconsin remains, with 5 + 5
        // across two invoices and its full name.
        Assert.Equal(("Wisconsin", 10m, 2), (wisconsin.StateName, wisconsin.TaxCharged, wisconsin.InvoiceCount));
    }
}
