using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviNia.App.Services;
using SyviNia.Core;
using SyviNia.Core.Models;

namespace SyviNia.App.ViewModels;

/// <summary>
/// The form behind the invoice editor: a client, the two dates, tax, and the billable lines,
/// with the total worked out as they are typed. A new client may be created inline, so a first
/// invoice does not need its own detour through the client page.
/// </summary>
public sealed partial class InvoiceEditorViewModel : ViewModelBase
{
    private const int DefaultPaymentTermDays = 30;

    private readonly Invoice? _editing;
    private readonly CurrencyFormatter _currency;

    public InvoiceEditorViewModel(
        IReadOnlyList<Client> clients, string suggestedNumber, DateOnly today,
        CurrencyFormatter currency, Invoice? editing = null)
    {
        Clients = new ObservableCollection<Client>(clients);
        _editing = editing;
        _currency = currency;

        if (editing is null)
        {
            Number = suggestedNumber;
            IssueDate = today;
            // For example, issued on 1 March, it falls due on 31 March.
            DueDate = today.AddDays(DefaultPaymentTermDays);
            // A new invoice opens with one blank row to type into.
            AddLineItem();
        }
        else
        {
            Number = editing.Number;
            IssueDate = editing.IssueDate;
            DueDate = editing.DueDate;
            Notes = editing.Notes ?? string.Empty;
            // First throws if the stored recurrence matches none of RecurrenceOption.All, so every
            // saved value must have an option.
            Recurrence = RecurrenceOption.All.First(option => option.Value == editing.Recurrence);
            // Must come before TaxRateText: selecting a client fills a blank rate from the state,
            // and setting the stored rate afterwards puts back the invoice's own rate, a zero one
            // included. A client missing from the list leaves this null, and CanSave stays false
            // until one is picked.
            SelectedClient = Clients.FirstOrDefault(client => client.Id == editing.ClientId);
            // A zero rate is shown as a blank box rather than "0", using the same "0.###" format
            // as the state suggestion, so 8.250 shows as 8.25.
            TaxRateText = editing.TaxRatePercent == 0
                ? string.Empty
                : editing.TaxRatePercent.ToString("0.###", UsFormats.Culture);
            // Ordering by Id keeps the rows in a stable order between openings.
            foreach (var item in editing.LineItems.OrderBy(item => item.Id))
            {
                // Goes through Add rather than AddLineItem, so an edited invoice gets no extra
                // blank row.
                Add(new InvoiceLineItemViewModel(item));
            }
        }
    }

    public ObservableCollection<InvoiceLineItemViewModel> LineItems { get; } = new();

    /// <summary>
    /// Fixed at construction: _editing never changes afterwards.
    /// </summary>
    public bool IsEditing => _editing is not null;

    /// <summary>The sheet's heading: "New invoice", or the number being edited.</summary>
    public string HeaderText => IsEditing ? "Invoice #" + Number : "New invoice";

    public string SaveLabel => IsEditing ? "Save changes" : "Create invoice";

    /// <summary>
    /// Whether a client is being made up on the spot. The form has nobody to save until there is
    /// a client to save it against, and "create a client on the client page first" was a real
    /// obstacle to the one place every user finds themselves: their very first invoice.
    /// </summary>
    public bool IsCreatingClient => !string.IsNullOrWhiteSpace(NewClientName);

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanSave))]
    public partial string Number { get; set; } = string.Empty;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(SelectedIssueDate))]
    [NotifyPropertyChangedFor(nameof(DueDateWarning))]
    public partial DateOnly IssueDate { get; set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(SelectedDueDate))]
    [NotifyPropertyChangedFor(nameof(DueDateWarning))]
    public partial DateOnly DueDate { get; set; }

    public DateTime? SelectedIssueDate
    {
        get => IssueDate.ToDateTime(TimeOnly.MinValue);
        // A cleared picker sends null, which is ignored, so the date always keeps a value.
        set { if (value is { } date) { IssueDate = DateOnly.FromDateTime(date); } }
    }

    public DateTime? SelectedDueDate
    {
        get => DueDate.ToDateTime(TimeOnly.MinValue);
        set { if (value is { } date) { DueDate = DateOnly.FromDateTime(date); } }
    }

    /// <summary>
    /// Not a block: an invoice can legitimately fall due before it issues, for example one billed
    /// in arrears. It says so plainly rather than saving a quietly odd date.
    /// </summary>
    public string? DueDateWarning => DueDate < IssueDate ? "The due date is before the issue date." : null;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanSave))]
    public partial Client? SelectedClient { get; set; }

    /// <summary>
    /// The name for a client created on the spot, or empty to use an existing one.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanSave))]
    [NotifyPropertyChangedFor(nameof(IsCreatingClient))]
    public partial string NewClientName { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string NewClientEmail { get; set; } = string.Empty;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Tax))]
    [NotifyPropertyChangedFor(nameof(TaxDisplay))]
    [NotifyPropertyChangedFor(nameof(TotalDisplay))]
    [NotifyPropertyChangedFor(nameof(TaxRateWarning))]
    public partial string TaxRateText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string Notes { get; set; } = string.Empty;

    /// <summary>
    /// Existing clients, so the user picks rather than retypes.
    /// </summary>
    public ObservableCollection<Client> Clients { get; }

    [ObservableProperty]
    public partial RecurrenceOption Recurrence { get; set; } = RecurrenceOption.All[0];

    public IReadOnlyList<RecurrenceOption> RecurrenceOptions => RecurrenceOption.All;

    public decimal Subtotal => LineItems.Sum(item => item.Amount);

    /// <summary>
    /// The rate as typed. Blank, or anything that does not parse to a percentage, is a zero rate
    /// rather than an error here: the form stays usable while the user is mid-edit, and
    /// <see cref="CanSave"/> is not the place to enforce the rule anyway, because saving zero tax
    /// is a legitimate thing to do for an out-of-state client.
    /// </summary>
    public decimal TaxRatePercent =>
        TransactionEditorViewModel.TryParseAmount(TaxRateText, out var rate) && rate is >= 0m and <= 100m
            ? rate
            : 0m;

    /// <summary>
    /// Rounds to cents with halves going up: a 0.10 subtotal at 5% is 0.005 tax, which becomes 0.01
    /// rather than 0.00. At 8.25%, 100.10 gives 8.25825, which becomes 8.26.
    /// </summary>
    public decimal Tax => decimal.Round(Subtotal * TaxRatePercent / 100m, 2, MidpointRounding.AwayFromZero);

    /// <summary>The state whose sales tax applies: the selected client's.</summary>
    public string? TaxState => SelectedClient?.State;

    /// <summary>
    /// Warns rather than blocks: a rate typed as "825" meaning 8.25 should not silently become 825%,
    /// and saying so here is clearer than letting it pass unnoticed.
    /// </summary>
    public string? TaxRateWarning
    {
        get
        {
            // Blank means a zero rate, so it gets no warning.
            if (string.IsNullOrWhiteSpace(TaxRateText))
            {
                return null;
            }
            return TransactionEditorViewModel.TryParseAmount(TaxRateText, out var rate)
                && rate is >= 0m and <= 100m
                    ? null
                    : "A sales-tax rate is a percentage between 0 and 100.";
        }
    }

    /// <summary>
    /// Shown under the rate box so that where the suggested rate comes from is visible, and that
    /// local rates may need adding by hand.
    /// </summary>
    public string TaxRateSource
    {
        get
        {
            var state = UsStates.Find(SelectedClient?.State);
            if (state is null)
            {
                return "Set the client's state to have this filled in.";
            }
            return UsStates.HasNoStatewideSalesTax(state.Code)
                ? $"{state.Name} levies no statewide sales tax."
                : $"{state.Name} statewide base rate. Local rates may add to it.";
        }
    }

    public decimal Total => Subtotal + Tax;

    public string SubtotalDisplay => _currency.Format(Subtotal);

    public string TaxDisplay => _currency.Format(Tax);

    public string TotalDisplay => _currency.Format(Total);

    /// <summary>
    /// An invoice needs a number, a usable billing target (either an existing client, or a
    /// name for a new one) and at least one complete line.
    /// </summary>
    public bool CanSave =>
        !string.IsNullOrWhiteSpace(Number)
        && (SelectedClient is not null || IsCreatingClient)
        && LineItems.Any(item => item.IsComplete);

    /// <summary>
    /// When the tax rate follows the state rather than being typed by hand, so that changing the
    /// client's state fills it in, while a rate the user has deliberately entered is left alone.
    /// Only ever overwrites a blank box, and only with a non-zero rate: picking a state with no
    /// statewide sales tax must not silently zero a rate the user has already typed.
    /// </summary>
    partial void OnSelectedClientChanged(Client? value)
    {
        if (string.IsNullOrWhiteSpace(TaxRateText)
            && UsStates.BaseSalesTaxRate(value?.State) is { } rate and > 0)
        {
            TaxRateText = rate.ToString("0.###", UsFormats.Culture);
        }
        // These read SelectedClient but have no generated notification, so they are raised by
        // hand.
        OnPropertyChanged(nameof(TaxState));
        OnPropertyChanged(nameof(TaxRateSource));
        RecalculateTotals();
    }

    public event EventHandler<InvoiceDraft>? Saved;

    public event EventHandler? Cancelled;

    /// <summary>
    /// Builds what the form describes, carrying the id of whatever is being edited so that saving
    /// updates rather than duplicates. The form does not touch the repository itself: it has no
    /// reason to know which repository, and a test can take the result and assert on it.
    /// </summary>
    public InvoiceDraft BuildDraft()
    {
        // An edit changes the passed-in invoice in place, so it keeps its id and the save updates
        // it.
        var invoice = _editing ?? new Invoice { Number = string.Empty };
        invoice.Number = Number.Trim();
        invoice.IssueDate = IssueDate;
        invoice.DueDate = DueDate;
        invoice.Tax = Tax;
        invoice.TaxRatePercent = TaxRatePercent;
        invoice.TaxState = TaxState;
        invoice.Notes = string.IsNullOrWhiteSpace(Notes) ? null : Notes.Trim();
        invoice.Recurrence = Recurrence.Value;

        // With no client selected, ClientId is left as it was, for whoever saves the draft to set
        // once NewClient exists.
        if (SelectedClient is not null)
        {
            invoice.ClientId = SelectedClient.Id;
        }

        // A brand-new invoice starts as a draft. An edit deliberately keeps its current status:
        // editing an invoice does not reset it to draft.
        if (!IsEditing)
        {
            invoice.Status = InvoiceStatus.Draft;
        }

        // Rows that are not complete are dropped from the saved invoice without a message.
        invoice.LineItems.Clear();
        foreach (var item in LineItems.Where(item => item.IsComplete))
        {
            invoice.LineItems.Add(item.ToModel());
        }

        // Built whenever a name is typed, even if an existing client is also selected.
        Client? newClient = IsCreatingClient
            ? new Client { Name = NewClientName.Trim(), Email = string.IsNullOrWhiteSpace(NewClientEmail) ? null : NewClientEmail.Trim() }
            : null;

        return new InvoiceDraft(invoice, newClient);
    }

    [RelayCommand]
    private void AddLineItem() => Add(new InvoiceLineItemViewModel());

    [RelayCommand]
    private void RemoveLineItem(InvoiceLineItemViewModel item)
    {
        // Never reduce the sheet to zero rows: a blank row is the empty state, and removing the
        // last one should leave the user with somewhere to type rather than nothing at all.
        if (LineItems.Count == 1)
        {
            item.Reset();
            return;
        }

        // Unsubscribing first means a removed row can no longer trigger recalculation, and the
        // handler no longer holds a reference to it.
        item.PropertyChanged -= OnLineItemChanged;
        LineItems.Remove(item);
        RecalculateTotals();
    }

    [RelayCommand]
    private void Save()
    {
        // The command has no CanExecute, so the check is repeated here before the draft is built.
        if (CanSave)
        {
            Saved?.Invoke(this, BuildDraft());
        }
    }

    [RelayCommand]
    private void Cancel() => Cancelled?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Every row must be added here so that its edits update the totals.
    /// </summary>
    private void Add(InvoiceLineItemViewModel item)
    {
        item.PropertyChanged += OnLineItemChanged;
        LineItems.Add(item);
        RecalculateTotals();
    }

    private void OnLineItemChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) =>
        RecalculateTotals();

    /// <summary>
    /// The totals have no backing fields, so each one is raised by hand whenever a row or the row
    /// list changes.
    /// </summary>
    private void RecalculateTotals()
    {
        OnPropertyChanged(nameof(Subtotal));
        OnPropertyChanged(nameof(SubtotalDisplay));
        OnPropertyChanged(nameof(Tax));
        OnPropertyChanged(nameof(TaxDisplay));
        OnPropertyChanged(nameof(Total));
        OnPropertyChanged(nameof(TotalDisplay));
        OnPropertyChanged(nameof(CanSave));
    }
}

/// <summary>What the form asks to be saved: an invoice, and a client to create first if any.</summary>
public sealed record InvoiceDraft(Invoice Invoice, Client? NewClient);
