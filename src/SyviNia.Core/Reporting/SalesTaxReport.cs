using SyviNia.Core.Models;

namespace SyviNia.Core.Reporting;

/// <summary>
/// The sales tax collected in a period, broken down by the state it was
/// charged in. This is what a state sales tax return is worked from.
/// </summary>
public sealed record SalesTaxReport
{
    /// <summary>
    /// Works out the sales tax from the invoices issued in the period that
    /// carry tax, one line per state. Drafts are left out, since they have
    /// not yet been issued.
    /// </summary>
    public static SalesTaxReport Calculate(
        IEnumerable<Invoice> invoices,
        DateOnly from,
        DateOnly to)
    {
        // Invoices that charge no tax are dropped here, so a state appears only when it actually
        // collected tax.
        var issued = invoices
            .Where(invoice => invoice.IssueDate >= from && invoice.IssueDate <= to)
            .Where(invoice => invoice.Status != InvoiceStatus.Draft)
            .Where(invoice => invoice.Tax > 0)
            .ToList();

        // Invoices with no state are grouped under one key. Any key that the state lookup does not
        // recognise is shown with the placeholder name.
        var byState = issued
            .GroupBy(invoice => invoice.TaxState ?? "Unknown")
            .Select(group => new StateSalesTax(
                group.Key,
                UsStates.Find(group.Key)?.Name ?? "State not recorded",
                group.Sum(invoice => invoice.Subtotal),
                group.Sum(invoice => invoice.Tax),
                group.Count()))
            .OrderByDescending(state => state.TaxCharged)
            .ToList();

        return new()
        {
            From = from,
            To = to,
            ByState = byState
        };
    }

    /// <summary>The first day of the report period.</summary>
    public required DateOnly From { get; init; }

    /// <summary>The last day of the report period.</summary>
    public required DateOnly To { get; init; }

    /// <summary>Tax collected, by the state it was charged in, the largest first.</summary>
    public required IReadOnlyList<StateSalesTax> ByState { get; init; }

    /// <summary>The sales tax collected across every state, the figure the return is worked from.</summary>
    public decimal TotalCollected => ByState.Sum(state => state.TaxCharged);

    /// <summary>The sales taxable amount across every state.</summary>
    public decimal TotalTaxable => ByState.Sum(state => state.TaxableAmount);

    /// <summary>True when no tax was charged in the period at all.</summary>
    public bool IsEmpty => ByState.Count == 0;
}

/// <summary>The sales tax collected in one state across the period.</summary>
public sealed record StateSalesTax(
    string StateCode,
    string StateName,
    decimal TaxableAmount,
    decimal TaxCharged,
    int InvoiceCount);
