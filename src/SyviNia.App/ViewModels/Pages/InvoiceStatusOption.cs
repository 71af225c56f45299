/*
 * Pairs each display label with the invoice status it filters by, where a null status means no
 * filter; the fixed All list supplies the choices and ToString shows the label.
 */
using SyviNia.Core.Models;

namespace SyviNia.App.ViewModels.Pages;

public sealed record InvoiceStatusOption(string Label, InvoiceDisplayStatus? Status)
{
    public static IReadOnlyList<InvoiceStatusOption> All { get; } =
    [
        new("All invoices", null),
        new("Drafts", InvoiceDisplayStatus.Draft),
        new("Sent", InvoiceDisplayStatus.Sent),
        new("Part paid", InvoiceDisplayStatus.PartlyPaid),
        new("Overdue", InvoiceDisplayStatus.Overdue),
        new("Paid", InvoiceDisplayStatus.Paid),
    ];

    public override string ToString() => Label;
}
