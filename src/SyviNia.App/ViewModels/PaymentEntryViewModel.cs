using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviNia.App.Services;
using SyviNia.Core;
using SyviNia.Core.Models;

namespace SyviNia.App.ViewModels;

/// <summary>
/// Receiving payment on an invoice, as the view model a Save/Cancel footer drives: the amount default, the date
/// and the over-pay guard, with no Avalonia control in it. <see cref="Confirmed"/> hands back the invoice's id,
/// the amount and the date.
/// </summary>
public sealed partial class PaymentEntryViewModel : ObservableObject
{
    private readonly decimal _outstanding;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanSave)), NotifyPropertyChangedFor(nameof(AmountWarning))]
    private string _amountText = string.Empty;

    /// <summary>
    /// Which day the payment is dated. <see cref="DateOnly"/> rather than <see cref="DateTime"/> because a calendar
    /// day is what the payment records.
    /// </summary>
    [ObservableProperty]
    private DateOnly _date;

    public PaymentEntryViewModel(Invoice invoice, DateOnly today, CurrencyFormatter currency)
    {
        Invoice = invoice;
        // A copy taken once, so the cap and the warning use the balance as it stood when the card
        // opened.
        _outstanding = invoice.Outstanding;

        Number = invoice.Number;
        ClientName = invoice.Client?.Name ?? "(no client)";
        TotalDisplay = currency.Format(invoice.Total);
        AlreadyPaidDisplay = currency.Format(invoice.AmountPaid);
        OutstandingDisplay = currency.Format(invoice.Outstanding);

        // The typical payment is the balance in full, so that is what the box opens holding.
        AmountText = Money.FormatPlain(invoice.Outstanding);
        Date = today;
    }

    public Invoice Invoice { get; }

    public string Number { get; }

    public string ClientName { get; }

    public string TotalDisplay { get; }

    public string AlreadyPaidDisplay { get; }

    public string OutstandingDisplay { get; }

    /// <summary>Whether any payment is on the invoice already. Decides whether the card shows the "Paid so far" row at all.</summary>
    public bool HasEarlierPayments => Invoice.AmountPaid > 0m;

    /// <summary>
    /// The DatePicker's binding: it works in <see cref="DateTime"/>, so this converts rather than shadowing
    /// <see cref="Date"/> — two backing fields for one date is how the two ends start disagreeing.
    /// </summary>
    public DateTime? SelectedDate
    {
        // Midnight of Date, so the picker never carries a time of day.
        get => Date.ToDateTime(TimeOnly.MinValue);
        set
        {
            // A null from the picker is ignored, so Date keeps its last day and never becomes
            // empty.
            if (value is { } selected)
            {
                Date = DateOnly.FromDateTime(selected);
            }
        }
    }

    /// <summary>The parsed amount, or zero while the text is not a number — the caller reads it after Save, when CanSave has already passed.</summary>
    public decimal Amount => TryParseAmount(out var amount) ? amount : 0m;

    /// <summary>A payment needs some positive amount in it.</summary>
    public bool CanSave => TryParseAmount(out var amount) && amount > 0m;

    /// <summary>
    /// Shown when the amount is not a positive number, or is more than is owing, so the user sees which number
    /// is off before pressing Save.
    /// </summary>
    public string? AmountWarning
    {
        get
        {
            // An empty box shows no warning. CanSave is already false, so Save stays off without a
            // message.
            if (AmountText.Trim().Length == 0)
            {
                return null;
            }

            if (!TryParseAmount(out var amount) || amount <= 0m)
            {
                return "Enter an amount like 250 or 1250.50.";
            }

            // Over-paying is not blocked: CanSave stays true and Save records the balance. With
            // 400.00 outstanding, typing 500 shows this warning and records 400.00.
            return amount > _outstanding
                ? $"Only {Money.Format(_outstanding)} is outstanding — that is what will be recorded."
                : null;
        }
    }

    /// <summary>The card's Save: the payment to record.</summary>
    public event EventHandler<PaymentEntry>? Confirmed;

    /// <summary>The card's Cancel: nothing recorded, nothing to undo.</summary>
    public event EventHandler? Cancelled;

    [RelayCommand]
    private void Save()
    {
        // Re-checked because the command's CanExecute is not bound to CanSave.
        if (!CanSave)
        {
            return;
        }

        // Never past the balance: capping here means the recorded payment never exceeds what is outstanding.
        Confirmed?.Invoke(this, new PaymentEntry(Invoice.Id, Math.Min(Amount, _outstanding), Date));
    }

    [RelayCommand]
    private void Cancel() => Cancelled?.Invoke(this, EventArgs.Empty);

    private bool TryParseAmount(out decimal amount)
    {
        // The dollar sign and grouping separators are the formatter's output, and a figure copied out of the
        // ledger will bring one along — they were never a parse failure.
        var text = AmountText.Replace("$", string.Empty, StringComparison.Ordinal)
            .Replace(",", string.Empty, StringComparison.Ordinal)
            .Trim();

        // NumberStyles.Number accepts a sign and a decimal point but no currency symbol, hence the
        // stripping above. "$1,250.50" becomes "1250.50" and parses to 1250.50. "-5" parses here
        // and is turned away by the positive check.
        return decimal.TryParse(text, NumberStyles.Number, UsFormats.Culture, out amount);
    }
}
