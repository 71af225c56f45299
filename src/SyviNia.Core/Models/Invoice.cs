namespace SyviNia.Core.Models;

/// <summary>
/// Where an invoice's money stands, on the record. This is the ground truth; "overdue" and
/// "partly paid" are <i>shown</i> (<see cref="InvoiceDisplayStatus"/>) rather than stored, because
/// each goes stale on its own the moment its due date passes.
/// </summary>
public enum InvoiceStatus
{
    Draft,
    Sent,
    Paid,
}

/// <summary>What an invoice looks like right now — stored status dressed up with the due date and the money taken in.</summary>
public enum InvoiceDisplayStatus
{
    Draft,
    Sent,
    Paid,
    PartlyPaid,

    /// <summary>Sent, due date past, nothing paid. Never anything the user got to say.</summary>
    Overdue,
}

/// <summary>How often an invoice repeats.</summary>
public enum InvoiceRecurrence
{
    None,
    Monthly,
    Quarterly,
    Yearly,
}

/// <summary>
/// An invoice sent to a <see cref="Client"/>. While tax rules are out of scope, the tax rate is a
/// setting the bookkeeper chooses per invoice (and may be zero), never a rule baked in.
/// </summary>
public sealed class Invoice
{
    public int Id { get; set; }

    public required string Number { get; set; }

    public int ClientId { get; set; }

    public Client? Client { get; set; }

    public DateOnly IssueDate { get; set; }

    public DateOnly DueDate { get; set; }

    public InvoiceStatus Status { get; set; } = InvoiceStatus.Draft;

    public decimal Subtotal { get; set; }

    public decimal Tax { get; set; }

    /// <summary>The combined rate (state + local) the tax amount was computed from, for display.</summary>
    public decimal TaxRatePercent { get; set; }

    /// <summary>Which US state's (and locale's) sales tax was charged, so the invoice shows the nexus it was sold under.</summary>
    public string? TaxState { get; set; }

    public decimal Total { get; set; }

    public string? Notes { get; set; }

    public InvoiceRecurrence Recurrence { get; set; } = InvoiceRecurrence.None;

    /// <summary>Money taken against this invoice, in whole or part. Never imputed from <see cref="Status"/> — a paid invoice with no payments recorded has revenue nobody can name.</summary>
    public ICollection<Transaction> Payments { get; } = [];

    /// <summary>What has actually been taken in, summed off the real records.</summary>
    public decimal AmountPaid => Payments.Sum(payment => payment.Amount);

    /// <summary>What is still owed. Cleared outright once the invoice is <see cref="InvoiceStatus.Paid"/>.</summary>
    public decimal Outstanding => Status == InvoiceStatus.Paid
        ? 0
        : Math.Max(0, Total - AmountPaid);

    /// <summary>Some money taken, not all.</summary>
    public bool IsPartlyPaid => AmountPaid > 0 && Outstanding > 0;

    /// <summary>
    /// When the next copy of a <see cref="InvoiceRecurrence"/> invoice is due, or null when this
    /// one doesn't recur. A date past the end of the next month lands on that month's last day —
    /// January 31 gives February 28.
    /// </summary>
    public DateOnly? NextIssueDate => Recurrence switch
    {
        InvoiceRecurrence.Monthly => IssueDate.AddMonths(1),
        InvoiceRecurrence.Quarterly => IssueDate.AddMonths(3),
        InvoiceRecurrence.Yearly => IssueDate.AddYears(1),
        _ => null,
    };

    /// <summary>
    /// How this invoice reads on <paramref name="today"/>: the stored status unless payments or the
    /// due date have turned it into something else. A partly paid invoice reads as partly paid even
    /// past its due date; only an unpaid one turns overdue.
    /// </summary>
    public InvoiceDisplayStatus DisplayStatusOn(DateOnly today) => Status switch
    {
        InvoiceStatus.Draft => InvoiceDisplayStatus.Draft,
        InvoiceStatus.Paid => InvoiceDisplayStatus.Paid,
        _ => IsPartlyPaid
            ? InvoiceDisplayStatus.PartlyPaid
            : DueDate < today
                ? InvoiceDisplayStatus.Overdue
                : InvoiceDisplayStatus.Sent,
    };

    /// <summary>Recompute Subtotal and Total from the line items and tax.</summary>
    public void Recalculate()
    {
        // This sums the stored Amount on each line; it does not call CalculateAmount, so line
        // amounts must be refreshed first.
        Subtotal = LineItems.Sum(item => item.Amount);
        // Tax is not recomputed from TaxRatePercent here; set it before calling this.
        Total = Subtotal + Tax;
    }

    public ICollection<InvoiceLineItem> LineItems { get; } = [];
}
