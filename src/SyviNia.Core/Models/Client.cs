namespace SyviNia.Core.Models;

/// <summary>A client you invoice. Free-text email/phone/address keep it simple and local.</summary>
public sealed class Client
{
    public int Id { get; set; }

    public required string Name { get; set; }

    public string? Email { get; set; }

    public string? Phone { get; set; }

    public string? Street { get; set; }

    public string? City { get; set; }

    /// <summary>A US state: a two-letter USPS code or its full name, e.g. "Wisconsin" or "WI".</summary>
    public string? State { get; set; }

    public string? PostalCode { get; set; }

    public string? Notes { get; set; }

    /// <summary>The mailing address as a single block that fits on an invoice, or empty if there isn't one.</summary>
    public string FormattedAddress => UsAddress.Format(Street, City, State, PostalCode);

    public ICollection<Invoice> Invoices { get; } = [];
}
