using SyviNia.Core.Models;

namespace SyviNia.Core.Reporting;

/// <summary>
/// The year's totals laid out against IRS Schedule C (Form 1040), line by line. A sole proprietor
/// reports on Schedule C, so this is the figure you hand your accountant at year end. The numbers
/// are the same ones the app computes everywhere else — this only lays them out the way Schedule C
/// does, and names any expenses still in no Schedule C line so nothing is under-reported by accident.
/// </summary>
public sealed record ScheduleCWorksheet
{
    public required int Year { get; init; }

    /// <summary>Receipts brought in — the money your office actually took in.</summary>
    public required decimal GrossReceipts { get; init; }

    /// <summary>All expenses for the year, reported or not.</summary>
    public required decimal TotalExpenses { get; init; }

    /// <summary>What Schedule C subtracts go down to — what is actually owed tax on.</summary>
    public decimal NetProfitOrLoss => GrossReceipts - TotalExpenses;

    public required IReadOnlyList<ScheduleCLineTotal> ExpenseLines { get; init; }

    /// <summary>Expenses with no Schedule C line to report them on. Not dropped — but total and say so.</summary>
    public required IReadOnlyList<CategoryTotal> UnassignedExpenses { get; init; }

    /// <summary>
    /// True whenever an expense had no line of its own, even though its amount was counted under
    /// Other expenses.
    /// </summary>
    public bool HasUnassignedExpenses => UnassignedExpenses.Count > 0;

    public static ScheduleCWorksheet Calculate(IEnumerable<Transaction> transactions, int year)
    {
        // Only the calendar year of each date is compared; the company's fiscal start month plays
        // no part, so a non-January fiscal year is still totalled January to December.
        var inYear = transactions.Where(t => t.Date.Year == year).ToList();

        var grossReceipts = inYear.Where(t => t.Type == EntryType.Income).Sum(t => t.Amount);

        var expenses = inYear.Where(t => t.Type == EntryType.Expense).ToList();

        var lineTotals = new Dictionary<ScheduleCLine, decimal>();
        foreach (var transaction in expenses)
        {
            // A transaction with no category is treated the same as a category mapped to None.
            var line = transaction.Category?.ScheduleCLine ?? ScheduleCLine.None;
            if (line == ScheduleCLine.None)
            {
                // A category that names no line has nowhere to go on the form but Other expenses —
                // keep the amount, and say so below.
                line = ScheduleCLine.OtherExpenses;
            }

            // GetValueOrDefault returns zero for a line seen for the first time, so the first
            // amount starts the running total.
            lineTotals[line] = lineTotals.GetValueOrDefault(line) + transaction.Amount;
        }

        // Only the lines that actually have money in them — a Schedule C does not need
        // thirty-three zero-filled rows. Order follows the form.
        var expenseLines = ScheduleCLines.ExpenseLines
            .Where(line => lineTotals.ContainsKey(line))
            .Select(line => new ScheduleCLineTotal(
                line,
                ScheduleCLines.Number(line),
                ScheduleCLines.Label(line),
                lineTotals[line]))
            .ToList();

        // This repeats the None test from the loop above, so every amount listed here has also
        // been folded into Other expenses; the list explains that line's total and does not add to
        // it.
        var unassigned = expenses
            .Where(t => (t.Category?.ScheduleCLine ?? ScheduleCLine.None) == ScheduleCLine.None)
            .GroupBy(t => t.Category?.Name ?? "Uncategorised")
            .Select(group => new CategoryTotal(group.Key, group.Sum(t => t.Amount)))
            .OrderByDescending(total => total.Amount)
            .ToList();

        // TotalExpenses sums every expense directly, so it equals the sum of ExpenseLines only
        // when every mapped line appears in ScheduleCLines.ExpenseLines.
        return new ScheduleCWorksheet
        {
            Year = year,
            GrossReceipts = grossReceipts,
            TotalExpenses = expenses.Sum(t => t.Amount),
            ExpenseLines = expenseLines,
            UnassignedExpenses = unassigned,
        };
    }
}

/// <summary>One Schedule C expense line and the total a year's expenses put on it.</summary>
public sealed record ScheduleCLineTotal(
    ScheduleCLine Line,
    string Number,
    string Label,
    decimal Amount);
