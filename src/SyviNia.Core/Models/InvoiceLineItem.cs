namespace SyviNia.Core.Models;

/// <summary>One billable line on an invoice: a description, a quantity, and a unit price.</summary>
public sealed class InvoiceLineItem
{
    public int Id { get; set; }

    public int InvoiceId { get; set; }

    public Invoice? Invoice { get; set; }

    public required string Description { get; set; }

    /// <summary>Hours, units, or any quantity the work was sold by.</summary>
    public decimal Quantity { get; set; } = 1;

    public decimal UnitPrice { get; set; }

    /// <summary>
    /// Stored separately from Quantity × UnitPrice and not kept in step automatically.
    /// </summary>
    public decimal Amount { get; set; }

    /// <summary>The amount this line should record: quantity × unit price, rounded for storage.</summary>
    public decimal CalculateAmount() =>
        decimal.Round(Quantity * UnitPrice, 2, MidpointRounding.AwayFromZero);
}
