/*
 * Lists the four recurrence choices offered to users, in display order. ToString returns the
 * label, so controls without a template show that text.
 */
using SyviNia.Core.Models;

namespace SyviNia.App.ViewModels;

public sealed record RecurrenceOption(string Label, InvoiceRecurrence Value)
{
    public static IReadOnlyList<RecurrenceOption> All { get; } =
    [
        new("Does not repeat", InvoiceRecurrence.None),
        new("Repeats monthly", InvoiceRecurrence.Monthly),
        new("Repeats quarterly", InvoiceRecurrence.Quarterly),
        new("Repeats yearly", InvoiceRecurrence.Yearly)
    ];

    public override string ToString() => Label;
}
