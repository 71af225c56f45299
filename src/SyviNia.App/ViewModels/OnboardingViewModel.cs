using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviNia.Core;
using SyviNia.Core.Models;
using SyviNia.Core.Services;

namespace SyviNia.App.ViewModels;

/// <summary>
/// First-run screen: the one company the app will record. Legal name is the only required field.
/// </summary>
public sealed partial class OnboardingViewModel : ViewModelBase
{
    private readonly ICompanyService _companies;

    /// <summary>Raised once the company is saved, with the saved record.</summary>
    public event EventHandler<Company>? Completed;

    public IReadOnlyList<MonthOption> Months => MonthOption.All;

    /// <summary>
    /// CanSave and the display-name placeholder are computed from the legal name, so each edit must
    /// announce both.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanSave)), NotifyPropertyChangedFor(nameof(DisplayNamePlaceholder))]
    private string _legalName;

    [ObservableProperty]
    private string _displayName;

    [ObservableProperty]
    private string _street;

    [ObservableProperty]
    private string _city;

    [ObservableProperty]
    private UsState? _state;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(PostalCodeWarning))]
    private string _postalCode;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(TaxIdLabel)), NotifyPropertyChangedFor(nameof(TaxIdPlaceholder)), NotifyPropertyChangedFor(nameof(TaxIdWarning))]
    private TaxIdKindOption _taxIdKind;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(TaxIdWarning))]
    private string _taxId;

    [ObservableProperty]
    private MonthOption _fiscalYearStart;

    [ObservableProperty]
    private bool _isSaving;

    /// <summary>The US states offered by the state picker.</summary>
    public IReadOnlyList<UsState> States => UsStates.All;

    public IReadOnlyList<TaxIdKindOption> TaxIdKinds => TaxIdKindOption.All;

    public string TaxIdLabel => UsTaxId.Describe(TaxIdKind.Kind);

    public string TaxIdPlaceholder => UsTaxId.PlaceholderFor(TaxIdKind.Kind);

    /// <summary>Shown under the ZIP box the moment it stops being five digits (or five digits and four more).</summary>
    public string? PostalCodeWarning => UsAddress.IsValidZip(PostalCode) ? null : "A ZIP code is five digits, or nine as 12345-6789.";

    /// <summary>Shown under the tax-ID box the moment it stops being the shape of the kind it is.</summary>
    public string? TaxIdWarning => UsTaxId.IsValid(TaxId, TaxIdKind.Kind)
        ? null
        : $"An {UsTaxId.Describe(TaxIdKind.Kind)} looks like {UsTaxId.PlaceholderFor(TaxIdKind.Kind)}.";

    public OnboardingViewModel(ICompanyService companyService)
    {
        _companies = companyService;
        _legalName = string.Empty;
        _displayName = string.Empty;
        _street = string.Empty;
        _city = string.Empty;
        _postalCode = string.Empty;
        // The defaults are the first tax-ID kind and January, since MonthOption.All starts at
        // month 1.
        _taxIdKind = TaxIdKindOption.All[0];
        _taxId = string.Empty;
        _fiscalYearStart = MonthOption.All[0];
    }

    public bool CanSave => !string.IsNullOrWhiteSpace(LegalName);

    /// <summary>
    /// When Display Name is blank it defaults to the legal name, which keeps the common case (one business,
    /// one name) short.
    /// </summary>
    public string DisplayNamePlaceholder => string.IsNullOrWhiteSpace(LegalName) ? "Same as business name" : LegalName.Trim();

    [RelayCommand]
    private async Task SaveAsync(CancellationToken cancellationToken)
    {
        // The command's CanExecute is not bound to CanSave, so both guards live here: a blank
        // legal name saves nothing, and a second invocation while a save is still awaiting returns
        // at once.
        if (!CanSave || IsSaving)
        {
            return;
        }

        IsSaving = true;
        try
        {
            // Trimmed once so the stored legal name and the display-name fallback below are the
            // same string.
            var legalName = LegalName.Trim();
            var company = new Company
            {
                LegalName = legalName,
                DisplayName = string.IsNullOrWhiteSpace(DisplayName) ? legalName : DisplayName.Trim(),
                Street = NullIfBlank(Street),
                City = NullIfBlank(City),
                State = State?.Code,
                PostalCode = NullIfBlank(PostalCode),
                TaxId = UsTaxId.Format(NullIfBlank(TaxId), TaxIdKind.Kind),
                TaxIdKind = TaxIdKind.Kind,
                FiscalYearStartMonth = FiscalYearStart.Number,
            };

            // Completed fires only after the service returns. A failed or cancelled save
            // propagates its exception and never raises it.
            var saved = await _companies.SaveAsync(company, cancellationToken);
            Completed?.Invoke(this, saved);
        }
        finally
        {
            // In finally so a failed or cancelled save still re-enables the form.
            IsSaving = false;
        }
    }

    /// <summary>
    /// Blank optional fields are stored as null, not as empty or whitespace: "  " becomes null and
    /// " Main St " becomes "Main St".
    /// </summary>
    private static string? NullIfBlank(string value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}

/// <summary>A calendar month, as offered by the fiscal-year-start pickers. Ordered 1–12 so the combo reads January–December.</summary>
public sealed record MonthOption(int Number, string Name)
{
    /// <summary>
    /// Number runs 1–12 and is what gets stored as FiscalYearStartMonth. The names come from
    /// UsFormats.Culture.
    /// </summary>
    public static IReadOnlyList<MonthOption> All { get; } =
    [
        .. Enumerable.Range(1, 12)
            .Select(static month => new MonthOption(month, UsFormats.Culture.DateTimeFormat.GetMonthName(month))),
    ];
}
