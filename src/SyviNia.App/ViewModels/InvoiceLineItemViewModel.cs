/*
 * Wraps one invoice line for editing, keeping quantity and unit price as text and parsing them
 * each time they are read. Text that TryParseAmount rejects counts as zero. A change to any text
 * field also raises change notices for the values derived from it: Amount, AmountDisplay and
 * IsComplete. ToModel writes the current values back to a model.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SyviNia.Core;
using SyviNia.Core.Models;

namespace SyviNia.App.ViewModels;

public sealed partial class InvoiceLineItemViewModel : ObservableObject
{
    private readonly InvoiceLineItem? _model;

    /// <summary>
    /// A blank line starts with a quantity of 1, so entering a unit price alone already gives an
    /// amount.
    /// </summary>
    public InvoiceLineItemViewModel()
    {
        QuantityText = "1";
    }

    public InvoiceLineItemViewModel(InvoiceLineItem model)
    {
        _model = model;
        Description = model.Description;
        // "0.##" drops trailing zeros, so a quantity of 2.50 shows as "2.5".
        QuantityText = model.Quantity.ToString("0.##", UsFormats.Culture);
        UnitPriceText = model.UnitPrice.ToString("0.##", UsFormats.Culture);
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsComplete))]
    private string description = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Amount))]
    [NotifyPropertyChangedFor(nameof(AmountDisplay))]
    [NotifyPropertyChangedFor(nameof(IsComplete))]
    private string quantityText = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Amount))]
    [NotifyPropertyChangedFor(nameof(AmountDisplay))]
    [NotifyPropertyChangedFor(nameof(IsComplete))]
    private string unitPriceText = string.Empty;

    public decimal Quantity => TransactionEditorViewModel.TryParseAmount(QuantityText, out var amount)
        ? amount
        : 0m;

    public decimal UnitPrice => TransactionEditorViewModel.TryParseAmount(UnitPriceText, out var amount)
        ? amount
        : 0m;

    /// <summary>
    /// Rounds to cents with halves going away from zero, for example 3 × 1.255 = 3.765 becomes
    /// 3.77.
    /// </summary>
    public decimal Amount => decimal.Round(Quantity * UnitPrice, 2, MidpointRounding.AwayFromZero);

    public string AmountDisplay => Amount.ToString("0.00", UsFormats.Culture);

    /// <summary>
    /// A line counts only once it has a non-blank description and a positive amount, so a zero or
    /// unparsable price leaves it incomplete.
    /// </summary>
    public bool IsComplete => !string.IsNullOrWhiteSpace(Description) && Amount > 0m;

    public InvoiceLineItem ToModel()
    {
        // When the line was built from a model, that same instance is changed in place and
        // returned, rather than a copy.
        var line = _model ?? new InvoiceLineItem { Description = string.Empty };
        line.Description = Description.Trim();
        line.Quantity = Quantity;
        line.UnitPrice = UnitPrice;
        line.Amount = Amount;
        return line;
    }

    /// <summary>
    /// Restores the blank-line state but keeps any wrapped model, so a later ToModel still writes
    /// into it.
    /// </summary>
    public void Reset()
    {
        Description = string.Empty;
        QuantityText = "1";
        UnitPriceText = string.Empty;
    }
}
