using SyviNia.Core.Reporting;

namespace SyviNia.App.ViewModels.Pages;

/// <summary>One state's collected sales tax, already formatted for display.</summary>
/// <param name="StateCode">The two-letter US state code the tax was collected in.</param>
/// <param name="StateName">The full state name, e.g. "New York".</param>
/// <param name="TaxableAmount">The taxable amount in this state that year, formatted for display.</param>
/// <param name="TaxCharged">The sales tax charged in this state that year, formatted for display.</param>
/// <param name="InvoiceCount">How many invoices contributed, for a quick reconciliation check.</param>
public sealed record StateSalesTaxRowViewModel(string StateCode, string StateName, string TaxableAmount, string TaxCharged, int InvoiceCount);
