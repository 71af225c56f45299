using System.Collections.ObjectModel;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviNia.Core.Models;
using SyviNia.Core.Services;

namespace SyviNia.App.ViewModels.Pages;

/// <summary>
/// The client list — every person or business a freelancer invoices, with contact details and
/// the editor dialog that adds and edits them. A client with invoices cannot be deleted.
/// </summary>
public sealed partial class ClientsViewModel : PageViewModelBase
{
    private readonly IClientService _clients;
    private readonly IInvoiceService _invoices;

    /// <summary>A client being added or edited, or <see langword="null"/> when no editor is open.</summary>
    [ObservableProperty] private ClientEditorViewModel? _editor;

    /// <summary>A client awaiting delete confirmation, or <see langword="null"/>.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DeleteConfirmationText))]
    private ClientRowViewModel? _pendingDelete;

    /// <summary>True while the list is being loaded.</summary>
    [ObservableProperty] private bool _isLoading;

    /// <inheritdoc />
    public ClientsViewModel(IClientService clients, IInvoiceService invoices)
    {
        _clients = clients;
        _invoices = invoices;
        Rows = new ObservableCollection<ClientRowViewModel>();
    }

    /// <inheritdoc />
    public override string Title => "Clients";

    /// <inheritdoc />
    public override string Subtitle => "The people and businesses you invoice.";

    /// <summary>The rows, in list order.</summary>
    public ObservableCollection<ClientRowViewModel> Rows { get; }

    /// <summary>
    /// True when there is nothing to show. Presenters observe this instead of recomputing
    /// <c>Rows.Count == 0</c> in markup; raised when the list reloads.
    /// </summary>
    public bool IsEmpty => Rows.Count == 0 && !IsLoading;

    /// <summary>The confirmation dialog's message for the pending delete, or null.</summary>
    public string? DeleteConfirmationText => PendingDelete is null
        ? null
        : $"Delete {PendingDelete.Name}? This cannot be undone.";

    /// <inheritdoc />
    public override void OnNavigatedTo() => _ = RunGuardedAsync(() => LoadAsync(), "Clients did not load.");

    /// <summary>Loads the client list.</summary>
    public async Task LoadAsync(CancellationToken cancellationToken = default)
    {
        IsLoading = true;
        try
        {
            var all = await _clients.GetAllAsync(cancellationToken);
            // Invoices are counted per client id: two invoices for client 4 give 4 → 2. A client
            // with no invoices is not in the map, so it gets 0, which is what allows its delete
            // button.
            var invoiceCounts = (await _invoices.GetAllAsync(cancellationToken))
                .GroupBy(invoice => invoice.ClientId)
                .ToDictionary(group => group.Key, group => group.Count());

            Rows.Clear();
            // The rows keep the order the service returns them in. Unlike categories, nothing is
            // sorted here.
            foreach (var client in all)
            {
                Rows.Add(new ClientRowViewModel(client, invoiceCounts.GetValueOrDefault(client.Id)));
            }
        }
        finally
        {
            IsLoading = false;
            // IsEmpty is computed, and IsLoading's change notice does not raise it, so it is
            // raised here. Because this is in the finally block, it is refreshed even when loading
            // throws.
            OnPropertyChanged(nameof(IsEmpty));
        }
    }

    [RelayCommand]
    private void NewClient() => Editor = OpenEditor(editing: null);

    [RelayCommand]
    private async Task EditAsync(ClientRowViewModel row)
    {
        // The client is fetched again by id because the row does not expose its model. If the
        // client no longer exists, no editor opens.
        var client = await _clients.GetAsync(row.Id);
        if (client is not null) { Editor = OpenEditor(client); }
    }

    [RelayCommand]
    private void RequestDelete(ClientRowViewModel row) => PendingDelete = row;

    [RelayCommand]
    private void CancelDelete() => PendingDelete = null;

    [RelayCommand]
    private Task ConfirmDeleteAsync(CancellationToken cancellationToken) =>
        RunGuardedAsync(async () =>
        {
            if (PendingDelete is null) { return; }
            await _clients.DeleteAsync(PendingDelete.Id, cancellationToken);
            // This is reached only when the delete succeeds. If the delete throws, the
            // confirmation keeps its row.
            PendingDelete = null;
            await LoadAsync(cancellationToken);
        }, "The client could not be deleted.");

    private ClientEditorViewModel OpenEditor(Client? editing)
    {
        // Opening the editor dismisses any pending delete confirmation.
        PendingDelete = null;
        var editor = new ClientEditorViewModel(editing);
        editor.Saved += (_, client) => RunGuardedAsync(() => PersistAsync(client), "The client could not be saved.");
        editor.Cancelled += (_, _) => Editor = null;
        return editor;
    }

    private async Task PersistAsync(Client client)
    {
        // An id of 0 marks a client that has not been stored yet.
        if (client.Id == 0) { await _clients.AddAsync(client); }
        else { await _clients.UpdateAsync(client); }
        // The editor is cleared only after a successful save, so a failed save leaves it in place.
        Editor = null;
        await LoadAsync();
    }
}

/// <summary>One client as the list shows it: the fields plus a count of invoices against it.</summary>
/// <param name="client">The client described.</param>
/// <param name="invoiceCount">How many invoices the client has.</param>
public sealed class ClientRowViewModel(Client client, int invoiceCount)
{
    private readonly Client _client = client;
    /// <summary>
    /// The count is fixed at load time. Invoices and CanDelete show it until the list reloads.
    /// </summary>
    private readonly int _invoiceCount = invoiceCount;

    /// <summary>The client's id, for commands.</summary>
    public int Id => _client.Id;

    /// <summary>The client's name.</summary>
    public string Name => _client.Name;

    /// <summary>The client's email, or an em-dash when none is on record.</summary>
    public string Email => _client.Email ?? "—";

    /// <summary>The client's phone, or an em-dash when none is on record.</summary>
    public string Phone => _client.Phone ?? "—";

    /// <summary>"None", "1 invoice", or "n invoices" — read straight off the list.</summary>
    public string Invoices => _invoiceCount switch
    {
        0 => "None",
        1 => "1 invoice",
        _ => $"{_invoiceCount} invoices",
    };

    /// <summary>True when the row's delete button should be offered.</summary>
    public bool CanDelete => _invoiceCount == 0;
}
