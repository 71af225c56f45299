using SyviNia.Core.Models;

namespace SyviNia.Core.Reporting;

/// <summary>Everything the dashboard shows, computed in one place.</summary>
public sealed record DashboardSummary
{
    /// <summary>The calendar month the headline figures refer to.</summary>
    public required DateOnly Month { get; init; }

    /// <summary>Banked income in that month.</summary>
    public required decimal IncomeThisMonth { get; init; }

    /// <summary>Banked expense in that month.</summary>
    public required decimal ExpensesThisMonth { get; init; }

    /// <summary>Banked net in that month: <c>Income − Expense</c>.</summary>
    public decimal NetThisMonth => IncomeThisMonth - ExpensesThisMonth;

    /// <summary>The last twelve months, oldest first.</summary>
    public required IReadOnlyList<MonthlyTotal> CashFlow { get; init; }

    /// <summary>Newest transactions and invoice lifecycle events, newest first.</summary>
    public required IReadOnlyList<ActivityEntry> RecentActivity { get; init; }

    /// <summary>Still owed: the balance of every open invoice.</summary>
    public required decimal Outstanding { get; init; }

    /// <summary>The part of <see cref="Outstanding"/> that is past due.</summary>
    public required decimal Overdue { get; init; }

    /// <summary>How many invoices are past due.</summary>
    public required int OverdueCount { get; init; }

    /// <summary>The part of <see cref="Outstanding"/> due within the coming week.</summary>
    public required decimal DueSoon { get; init; }

    /// <summary>Banked income so far this calendar year.</summary>
    public required decimal IncomeYearToDate { get; init; }

    /// <summary>Banked expense so far this calendar year.</summary>
    public required decimal ExpensesYearToDate { get; init; }

    /// <summary>Banked net so far this calendar year.</summary>
    public decimal NetYearToDate => IncomeYearToDate - ExpensesYearToDate;

    /// <summary>The year's largest expense categories, largest first.</summary>
    public required IReadOnlyList<CategoryTotal> TopExpenses { get; init; }

    /// <summary>Transactions this year to date that still have no category.</summary>
    public required int UncategorisedCount { get; init; }

    /// <summary>The next estimated-tax deadline on or after today.</summary>
    public required DateOnly NextTaxDeadline { get; init; }

    /// <summary>The quarter (1–4) of <see cref="NextTaxDeadline"/>.</summary>
    public required int NextTaxQuarter { get; init; }

    /// <summary>Days from the reference date to <see cref="NextTaxDeadline"/>.</summary>
    public int DaysToTaxDeadline { get; init; }

    /// <summary>Computes the summary. Pure and deterministic.</summary>
    /// <param name="transactions">Every transaction the ledger holds.</param>
    /// <param name="invoices">Every invoice the ledger holds.</param>
    /// <param name="today">The reference date (today).</param>
    /// <param name="activityCount">How many activity rows to keep.</param>
    public static DashboardSummary Calculate(
        IReadOnlyList<Transaction> transactions,
        IReadOnlyList<Invoice> invoices,
        DateOnly today,
        int activityCount = 6)
    {
        DateOnly month = new(today.Year, today.Month, 1);
        // The last day of the month, e.g. February 2024 gives the 29th.
        DateOnly monthEnd = month.AddMonths(1).AddDays(-1);

        ProfitAndLoss thisMonth = ProfitAndLoss.Calculate(transactions, month, monthEnd);

        // Twelve months ending now — the last one is always the month in view.
        DateOnly twelveMonthsAgo = month.AddMonths(-11);
        IReadOnlyList<MonthlyTotal> cashFlow =
            ProfitAndLoss.Calculate(transactions, twelveMonthsAgo, monthEnd).Months;

        DateOnly yearStart = new(today.Year, 1, 1);
        // Year to date ends at today rather than at the year's end, so entries dated later in the
        // year are left out.
        ProfitAndLoss yearToDate = ProfitAndLoss.Calculate(transactions, yearStart, today);

        // An invoice is open only when it is unpaid and still owes a positive balance. A paid
        // invoice, or one with nothing left to pay, never counts toward Outstanding, Overdue or
        // DueSoon.
        List<Invoice> openInvoices = [.. invoices.Where(invoice => invoice.Status != InvoiceStatus.Paid && invoice.Outstanding > 0m)];

        // Strictly before today. An invoice due today is not overdue; it lands in DueSoon.
        List<Invoice> pastDue = [.. openInvoices.Where(invoice => invoice.DueDate < today)];

        (int quarter, DateOnly deadline) = NextDeadline(today);

        return new DashboardSummary
        {
            Month = month,
            IncomeThisMonth = thisMonth.TotalIncome,
            ExpensesThisMonth = thisMonth.TotalExpenses,
            CashFlow = cashFlow,
            RecentActivity = BuildActivity(transactions, invoices, today, activityCount),
            Outstanding = openInvoices.Sum(invoice => invoice.Outstanding),
            Overdue = pastDue.Sum(invoice => invoice.Outstanding),
            OverdueCount = pastDue.Count,
            DueSoon = openInvoices
                .Where(invoice => invoice.DueDate >= today && invoice.DueDate <= today.AddDays(7))
                .Sum(invoice => invoice.Outstanding),
            IncomeYearToDate = yearToDate.TotalIncome,
            ExpensesYearToDate = yearToDate.TotalExpenses,
            TopExpenses = [.. yearToDate.ExpensesByCategory.Take(4)],
            UncategorisedCount = transactions.Count(transaction =>
                transaction.CategoryId is null && transaction.Date >= yearStart && transaction.Date <= today),
            NextTaxQuarter = quarter,
            NextTaxDeadline = deadline,
            DaysToTaxDeadline = deadline.DayNumber - today.DayNumber,
        };
    }

    private static (int Quarter, DateOnly Deadline) NextDeadline(DateOnly today)
    {
        // Last year is checked first so that a deadline falling early in the next calendar year,
        // still owed for last year's quarters, is found before this year's dates.
        foreach (int year in new[] { today.Year - 1, today.Year, today.Year + 1 })
        {
            foreach (int quarter in EstimatedTaxQuarters.All)
            {
                DateOnly due = EstimatedTaxQuarters.DueDate(year, quarter);
                // A deadline falling on today counts as next, so DaysToTaxDeadline can be zero.
                if (due >= today)
                {
                    return (quarter, due);
                }
            }
        }

        // Unreachable with three years spanned; the next Q1 is the safe fallback.
        return (1, EstimatedTaxQuarters.DueDate(today.Year + 1, 1));
    }

    private static IReadOnlyList<ActivityEntry> BuildActivity(
        IEnumerable<Transaction> transactions,
        IEnumerable<Invoice> invoices,
        DateOnly today,
        int count)
    {
        List<ActivityEntry> entries = [];

        // Invoice money already appears as the invoice event, not as two rows.
        foreach (Transaction transaction in transactions.Where(t => t.InvoiceId is null))
        {
            // SignedAmount keeps the sign, so expenses show as negative amounts.
            entries.Add(new ActivityEntry(
                transaction.Date,
                transaction.Description,
                transaction.Type == EntryType.Income ? "Income logged" : "Expense logged",
                transaction.SignedAmount,
                transaction.Type == EntryType.Income));
        }

        foreach (Invoice invoice in invoices)
        {
            // The status is worked out as of the reference date, so the same invoice can read
            // differently on different days.
            InvoiceDisplayStatus status = invoice.DisplayStatusOn(today);
            // The invoice is placed on its issue date whatever its status, and the row shows the
            // full total rather than the balance still owed.
            entries.Add(new ActivityEntry(
                invoice.IssueDate,
                invoice.Client?.Name ?? "Invoice #" + invoice.Number,
                "Invoice #" + invoice.Number + " " + status.ToString().ToLowerInvariant(),
                invoice.Total,
                status == InvoiceDisplayStatus.Paid));
        }

        // Sorted by date, newest first; rows on the same date put the larger absolute amount
        // first, so a big expense ranks beside a big income. Only the first count rows are kept,
        // and a count of zero yields an empty feed.
        return [..
            entries.OrderByDescending(entry => entry.Date)
                .ThenByDescending(entry => Math.Abs(entry.Amount))
                .Take(count)];
    }
}
