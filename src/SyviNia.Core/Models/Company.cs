namespace SyviNia.Core.Models;

/// <summary>
/// The business one looks like, held as data. Today this app serves one office — the seeded
/// company — but naming that company in code or in a view is the mistake this
/// type exists to prevent.
/// </summary>
public sealed class Company
{
    public int Id { get; set; }

    /// <summary>The registered name on the books, tax returns and so on.</summary>
    public required string LegalName { get; set; }

    /// <summary>What the app shows. Usually <see cref="LegalName"/>, but an office may be known by a shorter one.</summary>
    public required string DisplayName { get; set; }

    /// <summary>Where it lives.</summary>
    public string? Street { get; set; }

    public string? City { get; set; }

    /// <summary>A US state: a two-letter USPS code or its full name, e.g. "Wisconsin" or "WI".</summary>
    public string? State { get; set; }

    public string? PostalCode { get; set; }

    /// <summary>The business's own tax identification number — EIN or SSN — if it has one to file with.</summary>
    public string? TaxId { get; set; }

    /// <summary>Which kind of number <see cref="TaxId"/> is.</summary>
    public TaxIdKind TaxIdKind { get; set; }

    /// <summary>The fiscal year's opening month: the calendar January by default, but a taxpayer whose year ends elsewhere says so here.</summary>
    public int FiscalYearStartMonth { get; set; } = 1;

    /// <summary>The mailing address as a single block that fits on an invoice, or empty if there isn't one.</summary>
    public string? FormattedAddress => UsAddress.Format(Street, City, State, PostalCode);

    /// <summary>The tax number with its kind spelled out beside it, e.g. "EIN 12-3456789" — or null if there is no number.</summary>
    public string? FormattedTaxId =>
        string.IsNullOrWhiteSpace(TaxId) ? null : $"{UsTaxId.Describe(TaxIdKind)} {UsTaxId.Format(TaxId, TaxIdKind)}";
}
