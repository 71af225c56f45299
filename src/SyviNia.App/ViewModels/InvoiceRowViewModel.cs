/*
 * Presents one invoice as a row in a list, with its fields formatted as text and flags for which
 * actions apply. The display status is computed once, for the day passed in, so IsPaid, IsOverdue,
 * IsPartlyPaid and StatusLabel keep that day's view until the row is rebuilt. The remaining
 * properties read the invoice on every access. Money is formatted with the given currency
 * formatter.
 */
using SyviNia.App.Services;
using SyviNia.Core;
using SyviNia.Core.Models;

namespace SyviNia.App.ViewModels;

public sealed class InvoiceRowViewModel
{
    private CurrencyFormatter _currency;

    public InvoiceRowViewModel(Invoice invoice, DateOnly today, CurrencyFormatter currency)
    {
        _currency = currency;
        Model = invoice;
        Status = invoice.DisplayStatusOn(today);
    }

    public Invoice Model { get; }

    public int Id => Model.Id;

    public string Number => "#" + Model.Number;

    public string ClientName => Model.Client?.Name ?? "(no client)";

    public string Amount => _currency.Format(Model.Total);

    public string IssueDate => UsFormats.Medium(Model.IssueDate);

    public string DueDate => UsFormats.Medium(Model.DueDate);

    public InvoiceDisplayStatus Status { get; }

    public bool IsPaid => Status == InvoiceDisplayStatus.Paid;

    public bool IsOverdue => Status == InvoiceDisplayStatus.Overdue;

    public bool IsPartlyPaid => Status == InvoiceDisplayStatus.PartlyPaid;

    /// <summary>
    /// Only PartlyPaid gets custom wording. Every other status shows its enum name.
    /// </summary>
    public string StatusLabel => Status switch
    {
        InvoiceDisplayStatus.PartlyPaid => "Part paid",
        _ => Status.ToString()
    };

    /// <summary>
    /// Uses the invoice's own IsPartlyPaid rather than the day-based Status. When the invoice is
    /// not partly paid, the note is null, which also turns HasBalanceNote off.
    /// </summary>
    public string? BalanceNote => Model.IsPartlyPaid
        ? $"{_currency.Format(Model.AmountPaid)} paid · {_currency.Format(Model.Outstanding)} left"
        : null;

    /// <summary>True when 'Record payment' can still take money.</summary>
    public bool CanRecordPayment => Model.Outstanding > 0m;

    /// <summary>True while there's something left to do; paid invoices can't be marked again.</summary>
    public bool CanMarkPaid => Model.Status != InvoiceStatus.Paid;

    /// <summary>Marking a paid invoice as sent would knock it backwards.</summary>
    public bool CanMarkSent => Model.Status == InvoiceStatus.Draft;

    /// <summary>True when the client has an email address.</summary>
    public bool CanEmail => !string.IsNullOrWhiteSpace(Model.Client?.Email);

    public bool HasBalanceNote => BalanceNote is not null;

    /// <summary>
    /// None, and any value not listed here, gives null, which makes IsRecurring false.
    /// </summary>
    public string? RecurrenceNote => Model.Recurrence switch
    {
        InvoiceRecurrence.Monthly => "Repeats monthly",
        InvoiceRecurrence.Quarterly => "Repeats quarterly",
        InvoiceRecurrence.Yearly => "Repeats yearly",
        _ => null
    };

    public bool IsRecurring => RecurrenceNote is not null;
}
