/*
 * Holds the add/edit client form: the constructor copies an existing client's fields into
 * observable properties, showing nulls as empty text. The Save command turns the fields back into
 * a client and raises Saved, while Cancel only raises Cancelled. Build writes into the edited
 * client itself rather than a copy.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviNia.Core.Models;

namespace SyviNia.App.ViewModels;

/// <summary>Backs the add/edit client dialog.</summary>
public sealed partial class ClientEditorViewModel : ViewModelBase
{
    /// <summary>
    /// The client given for editing, or null for a new one; it also decides the header and button
    /// texts.
    /// </summary>
    private readonly Client? _editing;

    public ClientEditorViewModel(Client? editing = null)
    {
        _editing = editing;

        if (editing is not null)
        {
            Name = editing.Name;
            Email = editing.Email ?? string.Empty;
            Phone = editing.Phone ?? string.Empty;
            Street = editing.Street ?? string.Empty;
            City = editing.City ?? string.Empty;
            // The client keeps the state as a code, which is looked up here as a picker entry;
            // Build writes back that entry's Code.
            State = UsStates.Find(editing.State);
            PostalCode = editing.PostalCode ?? string.Empty;
            Notes = editing.Notes ?? string.Empty;
        }
    }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanSave))]
    public partial string Name { get; set; } = string.Empty;

    [ObservableProperty] public partial string Email { get; set; } = string.Empty;
    [ObservableProperty] public partial string Phone { get; set; } = string.Empty;

    [ObservableProperty] public partial string Street { get; set; } = string.Empty;
    [ObservableProperty] public partial string City { get; set; } = string.Empty;

    [ObservableProperty] public partial UsState? State { get; set; }

    /// <summary>
    /// PostalCodeWarning is computed from PostalCode, so each change here also raises its change
    /// notification.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(PostalCodeWarning))]
    public partial string PostalCode { get; set; } = string.Empty;

    [ObservableProperty] public partial string Notes { get; set; } = string.Empty;

    /// <summary>Every state, district, and territory, for the picker.</summary>
    public IReadOnlyList<UsState> States => UsStates.All;

    /// <summary>A prompt whenever the ZIP doesn't parse.</summary>
    public string? PostalCodeWarning =>
        UsAddress.IsValidZip(PostalCode) ? null : "A ZIP code is five digits, or nine as 12345-6789.";

    public bool IsEditing => _editing is not null;
    public string HeaderText => IsEditing ? $"Edit {_editing!.Name}" : "New client";
    public string SaveLabel => IsEditing ? "Save changes" : "Add client";

    public bool CanSave => !string.IsNullOrWhiteSpace(Name);

    /// <summary>Fired with the built client on save; the caller persists it.</summary>
    public event EventHandler<Client>? Saved;

    /// <summary>Fired when the dialog is cancelled.</summary>
    public event EventHandler? Cancelled;

    /// <summary>Builds the client from the form, updating the one being edited in place.</summary>
    public Client Build()
    {
        // For an edit this is the original instance, so its fields are overwritten in place;
        // otherwise a new client starts with an empty name.
        var client = _editing ?? new Client { Name = string.Empty };
        client.Name = Name.Trim();
        client.Email = NullIfBlank(Email);
        client.Phone = NullIfBlank(Phone);
        client.Street = NullIfBlank(Street);
        client.City = NullIfBlank(City);
        client.State = State?.Code;
        client.PostalCode = NullIfBlank(PostalCode);
        client.Notes = NullIfBlank(Notes);
        return client;
    }

    [RelayCommand]
    private void Save()
    {
        if (CanSave)
        {
            // With no Saved handler the null-conditional skips the whole call, Build included, so
            // the edited client stays unchanged.
            Saved?.Invoke(this, Build());
        }
    }

    [RelayCommand]
    private void Cancel() => Cancelled?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Blank or whitespace-only text becomes null and other text is trimmed, so "  " gives null and
    /// " Ann " gives "Ann".
    /// </summary>
    private static string? NullIfBlank(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
