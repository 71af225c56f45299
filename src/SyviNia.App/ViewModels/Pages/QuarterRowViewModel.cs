using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviNia.App.Services;
using SyviNia.Core;
using SyviNia.Core.Models;
using SyviNia.Core.Services;

namespace SyviNia.App.ViewModels.Pages;

/// <summary>
/// One row of the Tax page — a quarterly estimated payment, in view-model form
/// so it carries the display strings and the editable amount.
/// </summary>
public sealed partial class QuarterRowViewModel : ObservableObject
{
    /// <summary>
    /// Fixed when the row is built, so IsOverdue only changes when the row is rebuilt. A payment
    /// due on this date is not yet overdue.
    /// </summary>
    private readonly DateOnly _today;

    public QuarterRowViewModel(EstimatedTaxPayment payment, DateOnly today, CurrencyFormatter currency)
    {
        _today = today;
        Quarter = payment.Quarter;
        DueDate = EstimatedTaxQuarters.DueDate(payment.Year, payment.Quarter);
        Label = EstimatedTaxQuarters.Label(payment.Quarter);
        IsPaid = payment.IsPaid;
        AmountPaidValue = payment.AmountPaid;
        AmountPaidDisplay = currency.Format(payment.AmountPaid);
        // Shows a dash when there is no payment date.
        PaidOnDisplay = payment.PaidOn is { } paidOn ? UsFormats.Medium(paidOn) : "—";
        // A zero amount shows as an empty field rather than "0". "0.##" keeps at most two decimals
        // with no group separator, so 1250.50 edits as "1250.5".
        AmountText = payment.AmountPaid == 0m
            ? string.Empty
            : payment.AmountPaid.ToString("0.##", UsFormats.Culture);
    }

    /// <summary>The amount paid, edited inline before it is saved.</summary>
    [ObservableProperty]
    public partial string AmountText { get; set; }

    public int Quarter { get; }
    public DateOnly DueDate { get; }
    public string DueDateDisplay => UsFormats.Medium(DueDate);
    public string Label { get; }

    public bool IsPaid { get; }
    public decimal AmountPaidValue { get; }
    public string AmountPaidDisplay { get; }
    public string PaidOnDisplay { get; }

    /// <summary>Not yet paid and the due date has passed.</summary>
    public bool IsOverdue => !IsPaid && DueDate < _today;
}
