using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviNia.App.Services;
using SyviNia.Core;
using SyviNia.Core.Abstractions;
using SyviNia.Core.Models;
using SyviNia.Core.Services;

namespace SyviNia.App.ViewModels.Pages;

/// <summary>
/// The invoice list. One page does the whole job: browse, filter, draft a new one, and act on status.
/// Search and the status chips are CLIENT-side over the freelancer's own invoices; the mutations go
/// through <see cref="IInvoiceService"/>.
/// </summary>
public sealed partial class InvoicesViewModel : PageViewModelBase
{
    private readonly IInvoiceService _invoices;
    private readonly IClientService _clients;
    private readonly ICompanyService _companies;
    private readonly IPdfExporter _pdf;
    private readonly ITransactionExporter _csv;
    private readonly IEmailSender _email;
    private readonly IAppPaths _paths;
    private readonly CurrencyFormatter _currency;
    private readonly IClock _clock;
    private readonly List<Invoice> _all = [];

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(DeleteConfirmationText))] private InvoiceRowViewModel? _pendingDelete;
    [ObservableProperty] private string? _exportMessage;
    [ObservableProperty] private InvoiceEditorViewModel? _editor;
    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private PaymentEntryViewModel? _payment;
    [ObservableProperty] private string _searchText = string.Empty;
    [ObservableProperty] private InvoiceStatusOption _statusFilter = InvoiceStatusOption.All[0];

    public InvoicesViewModel(IInvoiceService invoices, IClientService clients, ICompanyService companies,
        IPdfExporter pdf, ITransactionExporter csv, IEmailSender email, IAppPaths paths,
        CurrencyFormatter currency, IClock clock)
    {
        _invoices = invoices;
        _clients = clients;
        _companies = companies;
        _pdf = pdf;
        _csv = csv;
        _email = email;
        _paths = paths;
        _currency = currency;
        _clock = clock;
    }

    public override string Title => "Invoices";

    public ObservableCollection<InvoiceRowViewModel> Rows { get; } = new();

    public IReadOnlyList<InvoiceStatusOption> StatusOptions => InvoiceStatusOption.All;

    public bool HasRows => Rows.Count > 0;

    /// <summary>True while the search text or the status chip narrows the list.</summary>
    public bool HasActiveFilters => !string.IsNullOrWhiteSpace(SearchText) || StatusFilter.Status is not null;
    /// <summary>
    /// Two different empty states: no invoices at all, or a filter that hides every one. While
    /// loading, both stay false.
    /// </summary>
    public bool IsEmpty => Rows.Count == 0 && !IsLoading && !HasActiveFilters;
    public bool IsFilteredToNothing => Rows.Count == 0 && !IsLoading && HasActiveFilters;

    /// <summary>
    /// "12 of 40 invoices" while a filter is active, plain "40 invoices" otherwise. Both this and
    /// the totals below are over what the freelancer is looking at, not the whole ledger, so every
    /// label has to mean the list on screen.
    /// </summary>
    public string FilteredCountLabel
    {
        get
        {
            // The filter counts as active only when it hides something. A search matching all 40
            // of 40 invoices still reads "40 invoices", and 12 of 40 reads "12 of 40 invoices".
            if (Rows.Count != _all.Count)
            {
                return $"{Rows.Count} of {_all.Count} invoices";
            }

            return $"{Rows.Count} invoice{(Rows.Count == 1 ? string.Empty : "s")}";
        }
    }

    /// <summary>
    /// Filtered() runs again on every read, so these totals always match the current search and
    /// chip.
    /// </summary>
    public string FilteredTotalDisplay => _currency.Format(Filtered().Sum(invoice => invoice.Total));
    public string FilteredOutstandingDisplay => _currency.Format(Filtered().Sum(invoice => invoice.Outstanding));

    // Spelled out so the confirmation names the invoice rather than reading back as a bare "Delete".
    public string? DeleteConfirmationText => PendingDelete is null
        ? null
        : $"Delete invoice {PendingDelete.Number}? This cannot be undone. Any payment already recorded against it stays in your books.";

    public override void OnNavigatedTo()
    {
        // Not awaited: navigation does not wait for the list to load. A failure is shown in
        // ErrorMessage.
        _ = RunGuardedAsync(() => LoadAsync(), "Invoices did not load.");
    }

    public async Task LoadAsync(CancellationToken cancellationToken = default)
    {
        IsLoading = true;
        try
        {
            var invoices = await _invoices.GetAllAsync(cancellationToken);
            // Replaced only after the fetch returns. If GetAllAsync throws, the previous list
            // stays and the finally block still clears IsLoading.
            _all.Clear();
            _all.AddRange(invoices);
            ApplyFilter();
        }
        finally
        {
            IsLoading = false;

            // IsLoading gates both of these, so neither notification above reached the UI when the
            // count actually decided them. Recompute once loading settles.
            OnPropertyChanged(nameof(IsEmpty));
            OnPropertyChanged(nameof(IsFilteredToNothing));
        }
    }

    private IEnumerable<Invoice> Filtered()
    {
        // Trimmed, so a search of only spaces matches everything.
        var needle = SearchText.Trim();

        return _all.Where(invoice =>
        {
            // Status is compared as displayed on today's date, the same date the rows are built
            // with, so the chip and the row badge agree even when a status changes with the date
            // alone.
            if (StatusFilter.Status is { } status && invoice.DisplayStatusOn(_clock.Today) != status)
            {
                return false;
            }

            if (needle.Length == 0)
            {
                return true;
            }

            return invoice.Number.Contains(needle, StringComparison.OrdinalIgnoreCase)
                || (invoice.Client?.Name.Contains(needle, StringComparison.OrdinalIgnoreCase) ?? false)
                || (invoice.Notes?.Contains(needle, StringComparison.OrdinalIgnoreCase) ?? false);
        });
    }

    private void ApplyFilter()
    {
        Rows.Clear();
        foreach (var invoice in Filtered())
        {
            Rows.Add(new InvoiceRowViewModel(invoice, _clock.Today, _currency));
        }

        OnPropertyChanged(nameof(HasRows));
        OnPropertyChanged(nameof(IsEmpty));
        OnPropertyChanged(nameof(IsFilteredToNothing));
        OnPropertyChanged(nameof(HasActiveFilters));
        OnPropertyChanged(nameof(FilteredCountLabel));
        OnPropertyChanged(nameof(FilteredTotalDisplay));
        OnPropertyChanged(nameof(FilteredOutstandingDisplay));
    }

    partial void OnSearchTextChanged(string value) => ApplyFilter();
    partial void OnStatusFilterChanged(InvoiceStatusOption value) => ApplyFilter();

    [RelayCommand]
    private void ClearFilters()
    {
        SearchText = string.Empty;
        StatusFilter = InvoiceStatusOption.All[0];
        // The setters re-filter only when a value actually changes. This call refreshes the list
        // even when both filters were already at their defaults.
        ApplyFilter();
    }

    [RelayCommand]
    private async Task NewInvoiceAsync(CancellationToken cancellationToken)
    {
        Editor = await OpenEditorAsync(editing: null, cancellationToken);
    }

    [RelayCommand]
    private async Task EditAsync(InvoiceRowViewModel row)
    {
        // Reload rather than reuse row.Model: the detail lines are not on the list, and an edit should
        // open on what is actually saved.
        var invoice = await _invoices.GetAsync(row.Id);
        if (invoice is not null)
        {
            // If the invoice was deleted since the list loaded, no editor opens.
            Editor = await OpenEditorAsync(invoice);
        }
    }

    [RelayCommand]
    private Task MarkSentAsync(InvoiceRowViewModel row) => RunGuardedAsync(async () =>
    {
        await _invoices.MarkAsSentAsync(row.Id);
        await LoadAsync();
    }, "The invoice could not be marked as sent.");

    [RelayCommand]
    private Task MarkPaidAsync(InvoiceRowViewModel row) => RunGuardedAsync(async () =>
    {
        await _invoices.MarkAsPaidAsync(row.Id, _clock.Today);
        await LoadAsync();
    }, "The invoice could not be marked as paid.");

    [RelayCommand]
    private Task ExportPdfAsync(InvoiceRowViewModel row) => RunGuardedAsync(async () =>
    {
        ExportMessage = null;

        var invoice = await _invoices.GetAsync(row.Id);
        if (invoice is null)
        {
            ErrorMessage = "That invoice no longer exists.";
            return;
        }

        var company = await _companies.GetAsync();
        if (company is null)
        {
            ErrorMessage = "Add your company profile in Settings before exporting.";
            return;
        }

        _paths.EnsureCreated();
        var destination = Path.Combine(_paths.ExportsDirectory, $"invoice-{invoice.Number}.pdf");
        await using (var stream = File.Create(destination))
        {
            // The stream is closed before the message reports the path, so the file is complete
            // when named.
            _pdf.WriteInvoice(invoice, company, stream);
        }

        ExportMessage = $"Saved to {destination}";
    }, "The invoice could not be exported.");

    [RelayCommand]
    private Task EmailAsync(InvoiceRowViewModel row) => RunGuardedAsync(async () =>
    {
        ExportMessage = null;

        var invoice = await _invoices.GetAsync(row.Id);
        if (invoice is null)
        {
            ErrorMessage = "That invoice no longer exists.";
            return;
        }

        if (string.IsNullOrWhiteSpace(invoice.Client?.Email))
        {
            ErrorMessage = $"{invoice.Client?.Name ?? "That client"} has no email address. Add one on the Clients page.";
            return;
        }

        var company = await _companies.GetAsync();
        if (company is null)
        {
            ErrorMessage = "Add your company profile in Settings before sending.";
            return;
        }

        if (!await _email.IsConfiguredAsync())
        {
            ErrorMessage = "No mail server is configured. Add one in Settings before sending.";
            return;
        }

        _paths.EnsureCreated();
        var attachment = Path.Combine(_paths.ExportsDirectory, $"invoice-{invoice.Number}.pdf");
        // The PDF is written and its stream closed before sending, so the attachment is complete
        // on disk. File.Create replaces an earlier export of the same number.
        await using (var stream = File.Create(attachment))
        {
            _pdf.WriteInvoice(invoice, company, stream);
        }

        // Client is not null here: a null client fails the email check above and returns.
        await _email.SendAsync(new EmailMessage
        {
            ToAddress = invoice.Client.Email,
            ToName = invoice.Client.Name,
            Subject = $"Invoice #{invoice.Number} from {company.DisplayName}",
            Body = $"Hello{(string.IsNullOrWhiteSpace(invoice.Client.Name) ? string.Empty : $" {invoice.Client.Name}")},{Environment.NewLine}{Environment.NewLine}Invoice #{invoice.Number} for {_currency.Format(invoice.Total)} is attached, due {invoice.DueDate.Medium()}.{Environment.NewLine}{Environment.NewLine}Thank you,{Environment.NewLine}{company.DisplayName}",
            AttachmentPath = attachment,
        });

        // Sending does not change the money either way, but a freelancer who has done the send part
        // and forgotten the status part is what this saves them.
        await _invoices.MarkAsSentAsync(invoice.Id);
        // The status changes only after SendAsync returns. A failed send leaves the invoice as it
        // was and shows the guarded error.
        await LoadAsync();
        ExportMessage = $"Sent to {invoice.Client.Email}.";
    }, "The invoice could not be emailed.");

    [RelayCommand]
    private async Task RecordPaymentAsync(InvoiceRowViewModel row)
    {
        // Opening the payment entry closes the delete prompt and the editor, so only one panel is
        // open at a time.
        PendingDelete = null;
        Editor = null;

        var invoice = await _invoices.GetAsync(row.Id);
        if (invoice is null)
        {
            ErrorMessage = "That invoice no longer exists.";
            return;
        }

        var entry = new PaymentEntryViewModel(invoice, _clock.Today, _currency);
        entry.Cancelled += (_, _) => Payment = null;
        entry.Confirmed += (_, payment) => _ = RunGuardedAsync(async () =>
        {
            await _invoices.RecordPaymentAsync(payment.InvoiceId, payment.Amount, payment.Date);
            // Cleared only after the payment is stored, so a failed attempt leaves the entry open
            // to retry.
            Payment = null;
            await LoadAsync();
            ExportMessage = $"Recorded {_currency.Format(payment.Amount)} against invoice #{invoice.Number}.";
        }, "The payment could not be recorded.");

        Payment = entry;
    }

    [RelayCommand]
    private Task DuplicateAsync(InvoiceRowViewModel row) => RunGuardedAsync(async () =>
    {
        // The copy takes the source's next issue date when it has one, else today.
        var issueDate = row.Model.NextIssueDate ?? _clock.Today;
        var copy = await _invoices.DuplicateAsync(row.Id, issueDate);
        await LoadAsync();

        ExportMessage = $"Created invoice #{copy.Number} as a draft.";

        // Open it on what is actually saved, the same as Edit does: not the row's own Model, which
        // could predate anything saved since the list last loaded.
        Editor = await OpenEditorAsync(await _invoices.GetAsync(copy.Id));
    }, "The invoice could not be duplicated.");

    [RelayCommand]
    private Task ExportCsvAsync(CancellationToken cancellationToken) => RunGuardedAsync(async () =>
    {
        // Exports the CURRENT filtered view, not _all: "export what I am looking at" is the useful
        // reading.
        var invoices = Filtered().ToList();

        _paths.EnsureCreated();
        // The file name carries only the day, so every export on the same day gets the same name.
        var destination = Path.Combine(_paths.ExportsDirectory, $"invoices-{_clock.Today:yyyy-MM-dd}.csv");
        await _csv.ExportInvoicesAsync(invoices, destination, cancellationToken);
        ExportMessage = $"Exported {invoices.Count} invoice{(invoices.Count == 1 ? string.Empty : "s")} to {destination}";
    }, "The invoice list could not be exported.");

    [RelayCommand]
    private void RequestDelete(InvoiceRowViewModel row) => PendingDelete = row;

    [RelayCommand]
    private void CancelDelete() => PendingDelete = null;

    [RelayCommand]
    private async Task ConfirmDeleteAsync(CancellationToken cancellationToken)
    {
        if (PendingDelete is null)
        {
            return;
        }

        // PendingDelete is cleared only after the delete completes.
        await _invoices.DeleteAsync(PendingDelete.Id, cancellationToken);
        PendingDelete = null;
        await LoadAsync(cancellationToken);
    }

    private async Task<InvoiceEditorViewModel> OpenEditorAsync(Invoice? editing, CancellationToken cancellationToken = default)
    {
        // Opening an editor drops any pending delete confirmation.
        PendingDelete = null;

        // Passed in rather than each editor re-querying for clients and a number.
        var clients = await _clients.GetAllAsync(cancellationToken);
        // An edited invoice keeps its number. Only a new one asks for the next number.
        var nextNumber = editing?.Number ?? await _invoices.GetNextNumberAsync(cancellationToken);
        var editor = new InvoiceEditorViewModel(clients, nextNumber, _clock.Today, _currency, editing);
        editor.Saved += (_, draft) => _ = RunGuardedAsync(() => PersistAsync(draft), "The invoice could not be saved.");
        editor.Cancelled += (_, _) => Editor = null;
        return editor;
    }

    private async Task PersistAsync(InvoiceDraft draft)
    {
        if (draft.NewClient is not null)
        {
            var client = await _clients.AddAsync(draft.NewClient);
            // The new client is added first so the invoice can carry its id. If the invoice save
            // then fails, the client stays saved.
            draft.Invoice.ClientId = client.Id;
        }

        // The invoice keeps its client by id alone.
        draft.Invoice.Client = null;

        // An invoice that has not been saved yet is added; any other is updated by id.
        if (draft.Invoice.Id == 0)
        {
            await _invoices.AddAsync(draft.Invoice);
        }
        else
        {
            await _invoices.UpdateAsync(draft.Invoice);
        }

        // Closed only after the save succeeds. On failure the guarded error shows and the editor
        // keeps the freelancer's input.
        Editor = null;
        await LoadAsync();
    }
}
