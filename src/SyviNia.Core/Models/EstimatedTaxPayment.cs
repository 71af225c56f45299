namespace SyviNia.Core.Models;

/// <summary>
/// A quarterly estimated tax payment (IRS Form 1040-ES) — what a sole proprietor sends in Apr 15,
/// Jun 15, Sep 15 and Jan 15 for the tax year, rather than at the year's end. One row per quarter
/// paid; the quarter's deadline is a fact about the calendar, not something the row stores.
/// </summary>
public sealed class EstimatedTaxPayment
{
    public int Id { get; set; }

    /// <summary>The tax year this payment counts against.</summary>
    public int Year { get; set; }

    /// <summary>1–4, the quarter's standard number. See <see cref="EstimatedTaxQuarters"/>.</summary>
    public int Quarter { get; set; }

    public decimal AmountPaid { get; set; }

    /// <summary>When it was sent, kept as the date the taxpayer knows from their own records.</summary>
    public DateOnly? PaidOn { get; set; }

    public string? Notes { get; set; }

    /// <summary>A quarter is paid once a payment is recorded for it.</summary>
    public bool IsPaid => PaidOn is not null;
}

/// <summary>The four Form 1040-ES estimated-payment quarters an individual taxpayer (a sole proprietor) pays in.</summary>
public static class EstimatedTaxQuarters
{
    /// <summary>
    /// When the quarter's payment is due. Q1 through Q3 fall in the tax year itself; Q4 — whose
    /// period runs Sep–Dec — is due Jan 15 of the <i>next</i> year, which is why it takes the
    /// rollover to compute.
    /// </summary>
    public static DateOnly DueDate(int year, int quarter) => quarter switch
    {
        1 => new DateOnly(year, 4, 15),
        2 => new DateOnly(year, 6, 15),
        3 => new DateOnly(year, 9, 15),
        4 => new DateOnly(year + 1, 1, 15),
        _ => throw new ArgumentOutOfRangeException(nameof(quarter), quarter, "Quarters run from 1 to 4."),
    };

    /// <summary>The span of days whose income the quarter's payment covers, for reading beside the worksheet.</summary>
    public static (DateOnly Start, DateOnly End) Period(int year, int quarter) => quarter switch
    {
        1 => (new DateOnly(year, 1, 1), new DateOnly(year, 3, 31)),
        2 => (new DateOnly(year, 4, 1), new DateOnly(year, 5, 31)),
        3 => (new DateOnly(year, 6, 1), new DateOnly(year, 8, 31)),
        4 => (new DateOnly(year, 9, 1), new DateOnly(year, 12, 31)),
        _ => throw new ArgumentOutOfRangeException(nameof(quarter), quarter, "Quarters run from 1 to 4."),
    };

    /// <summary>How the quarter is named, e.g. "Q1 — Jan 1 to Mar 31".</summary>
    public static string Label(int quarter) => quarter switch
    {
        1 => "Q1 — Jan 1 to Mar 31",
        2 => "Q2 — Apr 1 to May 31",
        3 => "Q3 — Jun 1 to Aug 31",
        4 => "Q4 — Sep 1 to Dec 31",
        _ => $"Q{quarter}",
    };

    public static IReadOnlyList<int> All { get; } = [1, 2, 3, 4];
}
