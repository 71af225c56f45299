using SyviNia.Core.Models;

namespace SyviNia.Core.Reporting;

/// <summary>
/// The totals behind the profit and loss report: what came in, what went
/// out, and what is left over, overall and broken down by category.
/// </summary>
public sealed record ProfitAndLoss
{
    /// <summary>
    /// Works out the profit and loss for the period. A transaction counts
    /// when its date falls between <paramref name="from"/> and
    /// <paramref name="to"/>, inclusive at both ends.
    /// </summary>
    public static ProfitAndLoss Calculate(
        IEnumerable<Transaction> transactions,
        DateOnly from,
        DateOnly to)
    {
        // The list is materialised once so that the type filters and the monthly pass below read
        // the same snapshot instead of re-enumerating the source.
        var inPeriod = transactions
            .Where(t => t.Date >= from && t.Date <= to)
            .ToList();

        var income = inPeriod.Where(t => t.Type == EntryType.Income).ToList();
        var expenses = inPeriod.Where(t => t.Type == EntryType.Expense).ToList();

        return new ProfitAndLoss
        {
            From = from,
            To = to,
            TotalIncome = income.Sum(t => t.Amount),
            TotalExpenses = expenses.Sum(t => t.Amount),
            IncomeByCategory = GroupByCategory(income),
            ExpensesByCategory = GroupByCategory(expenses),
            Months = MonthlyTotals(inPeriod, from, to),
        };
    }

    /// <summary>The first day of the report period.</summary>
    public required DateOnly From { get; init; }

    /// <summary>The last day of the report period.</summary>
    public required DateOnly To { get; init; }

    /// <summary>Everything that came in during the period.</summary>
    public required decimal TotalIncome { get; init; }

    /// <summary>Everything that went out during the period.</summary>
    public required decimal TotalExpenses { get; init; }

    /// <summary>What is left over after expenses: income less expenses.</summary>
    public decimal NetProfit => TotalIncome - TotalExpenses;

    /// <summary>
    /// Income broken down by category, the largest first, with an Uncategorised
    /// line for anything that has no category.
    /// </summary>
    public required IReadOnlyList<CategoryTotal> IncomeByCategory { get; init; }

    /// <summary>Expenses broken down by category, the largest first.</summary>
    public required IReadOnlyList<CategoryTotal> ExpensesByCategory { get; init; }

    /// <summary>
    /// Income, expenses and profit month by month across the period, one entry
    /// per calendar month from the month of <see cref="From"/> to the month of
    /// <see cref="To"/>, with empty months shown as zero.
    /// </summary>
    public required IReadOnlyList<MonthlyTotal> Months { get; init; }

    /// <summary>
    /// What the profit would cost in tax at the given rate. Returns zero when
    /// there is no profit to be taxed, because there is no tax on a loss.
    /// </summary>
    public decimal EstimatedTax(decimal ratePercent)
    {
        // A zero or negative profit gives zero tax rather than a negative figure, so a loss never
        // shows as a refund.
        if (NetProfit <= 0)
        {
            return 0m;
        }

        // The rate is a percentage, so 20 means a fifth. For example, a profit of 1234.565 at 20%
        // gives 246.913, which rounds to 246.91. An exact midpoint such as 0.125 goes to 0.13.
        return decimal.Round(NetProfit * ratePercent / 100m, 2, MidpointRounding.AwayFromZero);
    }

    private static IReadOnlyList<CategoryTotal> GroupByCategory(
        IEnumerable<Transaction> transactions)
    {
        // Transactions with no category are pooled under one Uncategorised line. Equal amounts are
        // ordered by name using the current culture, so the order stays fixed from run to run on
        // the same machine.
        return transactions
            .GroupBy(t => t.Category?.Name ?? "Uncategorised")
            .Select(group => new CategoryTotal(group.Key, group.Sum(t => t.Amount)))
            .OrderByDescending(total => total.Amount)
            .ThenBy(total => total.CategoryName, StringComparer.CurrentCulture)
            .ToList()
            .AsReadOnly();
    }

    private static IReadOnlyList<MonthlyTotal> MonthlyTotals(
        IReadOnlyList<Transaction> transactions,
        DateOnly from,
        DateOnly to)
    {
        var totals = new List<MonthlyTotal>();
        // The loop steps through the first day of each month so that partial months at either end
        // still get an entry. For example, 15 Jan to 3 Mar gives Jan, Feb and Mar. When from is
        // after to, the list is empty.
        for (var month = new DateOnly(from.Year, from.Month, 1);
             month <= new DateOnly(to.Year, to.Month, 1);
             month = month.AddMonths(1))
        {
            var income = 0m;
            var expenses = 0m;
            // Each month rescans every transaction, so the cost grows with months times
            // transactions.
            foreach (var transaction in transactions.Where(t =>
                         t.Date.Year == month.Year && t.Date.Month == month.Month))
            {
                if (transaction.Type == EntryType.Income)
                {
                    income += transaction.Amount;
                }
                else
                {
                    expenses += transaction.Amount;
                }
            }

            // A month with no transactions is still added, with zero income and zero expenses.
            totals.Add(new MonthlyTotal(month, income, expenses));
        }

        return totals;
    }
}

/// <summary>The amount that has come in or gone out for one category in a report.</summary>
public sealed record CategoryTotal(string CategoryName, decimal Amount);

/// <summary>
/// Income and expenses for one month, with what was left over once expenses
/// were paid.
/// </summary>
public sealed record MonthlyTotal(DateOnly Month, decimal Income, decimal Expenses)
{
    /// <summary>What is left over for the month: income less expenses.</summary>
    public decimal Net => Income - Expenses;
}
