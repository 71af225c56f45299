/*
 * Backs the settings page, where the company profile, the SMTP mail settings and the update-check
 * preference are edited, and the data folder can be opened in a file manager. Each visit runs
 * LoadAsync, which reads the mail settings and then the company profile through the injected
 * services into observable properties. Labels, warnings and CanSave are recomputed from those
 * properties through NotifyPropertyChangedFor. The save commands trim the edited values and write
 * them back, with mail values going to the settings store under "smtp." keys. The _loadingSettings
 * flag links LoadMailSettingsAsync and OnUpdateChecksAllowedChanged, so a preference assigned
 * during a load is not written straight back.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviNia.Core.Abstractions;
using SyviNia.Core.Models;
using SyviNia.Core.Services;
using SyviNia.Updates;

namespace SyviNia.App.ViewModels.Pages;

public sealed partial class SettingsViewModel : PageViewModelBase
{
    private readonly ICompanyService _companyService;
    private readonly IAppSettingsService _settings;
    private readonly IUpdateService _updates;
    private readonly ISecretProtector _protector;
    private readonly IAppPaths _paths;
    /// <summary>
    /// True only while LoadMailSettingsAsync reads the store, so values assigned from storage are
    /// not persisted again.
    /// </summary>
    private bool _loadingSettings;

    public SettingsViewModel(
        ICompanyService companyService,
        IAppSettingsService settings,
        IUpdateService updates,
        ISecretProtector protector,
        IAppPaths paths)
    {
        _companyService = companyService;
        _settings = settings;
        _updates = updates;
        _protector = protector;
        _paths = paths;

        AppVersion = typeof(SettingsViewModel).Assembly.GetName().Version is { } version
            ? $"{version.Major}.{version.Minor}.{version.Build}"
            : "unknown";
        CommonCurrencies =
        [
            "USD", "EUR", "GBP", "CAD", "AUD", "CHF", "SEK", "NOK", "DKK", "PLN", "CZK", "JPY"
        ];
    }

    /// <summary>
    /// CanSave depends on LegalName, so it is re-raised here; SaveAsync checks it before writing.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSave))]
    private string _legalName = string.Empty;

    [ObservableProperty]
    private string _displayName = string.Empty;

    [ObservableProperty]
    private string _street = string.Empty;

    [ObservableProperty]
    private string _city = string.Empty;

    [ObservableProperty]
    private UsState? _state;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PostalCodeWarning))]
    private string _postalCode = string.Empty;

    /// <summary>
    /// Label, placeholder and warning all depend on the selected kind, so changing the kind
    /// refreshes all three.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TaxIdLabel))]
    [NotifyPropertyChangedFor(nameof(TaxIdPlaceholder))]
    [NotifyPropertyChangedFor(nameof(TaxIdWarning))]
    private TaxIdKindOption _taxIdKind = TaxIdKindOption.All[0];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TaxIdWarning))]
    private string _taxId = string.Empty;

    [ObservableProperty]
    private MonthOption _fiscalYearStart = MonthOption.All[0];

    [ObservableProperty]
    private bool _showSavedConfirmation;

    public IReadOnlyList<UsState> States => UsStates.All;

    public IReadOnlyList<TaxIdKindOption> TaxIdKinds => TaxIdKindOption.All;

    public string TaxIdLabel => UsTaxId.Describe(TaxIdKind.Kind);

    public string TaxIdPlaceholder => UsTaxId.PlaceholderFor(TaxIdKind.Kind);

    public string? PostalCodeWarning =>
        UsAddress.IsValidZip(PostalCode) ? null : "A ZIP code is five digits, or nine as 12345-6789.";

    public string? TaxIdWarning =>
        UsTaxId.IsValid(TaxId, TaxIdKind.Kind)
            ? null
            : $"An {UsTaxId.Describe(TaxIdKind.Kind)} looks like {UsTaxId.PlaceholderFor(TaxIdKind.Kind)}.";

    [ObservableProperty]
    private string _smtpHost = string.Empty;

    /// <summary>
    /// The port is kept and stored as text and is never parsed here; "587" is also the fallback
    /// used when loading.
    /// </summary>
    [ObservableProperty]
    private string _smtpPort = "587";

    [ObservableProperty]
    private bool _smtpUseSsl;

    [ObservableProperty]
    private string _smtpUsername = string.Empty;

    [ObservableProperty]
    private string _smtpPassword = string.Empty;

    [ObservableProperty]
    private string _smtpFromAddress = string.Empty;

    [ObservableProperty]
    private string _smtpFromName = string.Empty;

    /// <summary>
    /// PasswordHint reads this value but is not linked to it by an attribute, so each place that
    /// changes it raises PasswordHint by hand.
    /// </summary>
    [ObservableProperty]
    private bool _hasStoredSmtpPassword;

    [ObservableProperty]
    private bool _showMailSavedConfirmation;

    [ObservableProperty]
    private bool _updateChecksAllowed;

    /// <summary>
    /// Copied from _updates.IsAvailable on each load, not persisted.
    /// </summary>
    [ObservableProperty]
    private bool _canCheckForUpdates;

    public string AppVersion { get; }

    public bool CanStorePassword => _protector.IsSupported;

    /// <summary>
    /// An unsupported protector takes priority over a stored password when choosing the hint.
    /// </summary>
    public string PasswordHint => !CanStorePassword
        ? "This platform cannot store a password securely, so it will not be saved."
        : HasStoredSmtpPassword
            ? "A password is saved. Leave blank to keep it."
            : "Encrypted with your Windows account, so only you can read it.";

    public override string Title => "Settings";

    public IReadOnlyList<string> CommonCurrencies { get; }

    public IReadOnlyList<MonthOption> Months => MonthOption.All;

    public string DatabaseFilePath => _paths.DatabaseFilePath;

    /// <summary>
    /// A name made only of whitespace counts as empty.
    /// </summary>
    public bool CanSave => !string.IsNullOrWhiteSpace(LegalName);

    /// <summary>
    /// Reloads on every visit, so unsaved edits from an earlier visit are replaced by stored
    /// values. A failure is shown in ErrorMessage.
    /// </summary>
    public override void OnNavigatedTo() => _ = RunGuardedAsync(() => LoadAsync(), "Settings did not load.");

    [RelayCommand]
    private async Task SaveAsync(CancellationToken cancellationToken)
    {
        // Returns without setting any error, so a blank legal name is simply not saved.
        if (!CanSave)
        {
            return;
        }

        var legalName = LegalName.Trim();
        await _companyService.SaveAsync(
            new Company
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
            },
            cancellationToken);

        // Set only after the save completes; if SaveAsync throws, the confirmation keeps its
        // previous value.
        ShowSavedConfirmation = true;
    }

    public async Task LoadAsync(CancellationToken cancellationToken = default)
    {
        // Mail settings load first, so they are filled in even when no company profile exists and
        // the method returns early.
        await LoadMailSettingsAsync(cancellationToken);

        var company = await _companyService.GetAsync(cancellationToken);
        // With no profile, the company fields keep whatever they held before, and the message
        // shows.
        if (company is null)
        {
            Log.Warning("SettingsViewModel", "Settings opened with no company profile saved.");
            ErrorMessage = "No company profile was found. Fill this in and save to create one.";
            return;
        }

        LegalName = company.LegalName;
        DisplayName = company.DisplayName;
        Street = company.Street ?? string.Empty;
        City = company.City ?? string.Empty;
        State = UsStates.Find(company.State);
        PostalCode = company.PostalCode ?? string.Empty;
        TaxId = company.TaxId ?? string.Empty;
        TaxIdKind = TaxIdKindOption.For(company.TaxIdKind);
        // A stored month that matches no option, such as 0 or 13, falls back to the first option.
        FiscalYearStart =
            MonthOption.All.FirstOrDefault(month => month.Number == company.FiscalYearStartMonth)
            ?? MonthOption.All[0];
        ShowSavedConfirmation = false;
    }

    private async Task LoadMailSettingsAsync(CancellationToken cancellationToken)
    {
        _loadingSettings = true;
        try
        {
            // Missing keys fall back to empty text, and the port falls back to "587".
            SmtpHost = await _settings.GetAsync("smtp.host", cancellationToken) ?? string.Empty;
            SmtpPort = await _settings.GetAsync("smtp.port", cancellationToken) ?? "587";
            SmtpUseSsl = await _settings.GetBoolAsync("smtp.useSsl", false, cancellationToken);
            SmtpUsername = await _settings.GetAsync("smtp.username", cancellationToken) ?? string.Empty;
            SmtpFromAddress = await _settings.GetAsync("smtp.fromAddress", cancellationToken) ?? string.Empty;
            SmtpFromName = await _settings.GetAsync("smtp.fromName", cancellationToken) ?? string.Empty;

            var password = await _settings.GetAsync("smtp.password", cancellationToken);
            // Only the presence of a stored value is checked.
            HasStoredSmtpPassword = !string.IsNullOrEmpty(password);
            CanCheckForUpdates = _updates.IsAvailable;
            // Assigning this triggers OnUpdateChecksAllowedChanged, which skips the write because
            // _loadingSettings is still true.
            UpdateChecksAllowed = await _settings.GetBoolAsync("updates.allowed", false, cancellationToken);
        }
        finally
        {
            // Also after a failed read, so later toggles are saved again.
            _loadingSettings = false;
        }

        // the stored password is never read back into the box.
        SmtpPassword = string.Empty;
        ShowMailSavedConfirmation = false;
        // HasStoredSmtpPassword may have changed above, so the hint is refreshed.
        OnPropertyChanged(nameof(PasswordHint));
    }

    [RelayCommand]
    private Task SaveMailSettingsAsync(CancellationToken cancellationToken) =>
        RunGuardedAsync(async () =>
        {
            // The writes run one after another; if one throws, the later ones are skipped and the
            // earlier ones are not rolled back here.
            await _settings.SetAsync("smtp.host", SmtpHost.Trim(), cancellationToken);
            await _settings.SetAsync("smtp.port", SmtpPort.Trim(), cancellationToken);
            await _settings.SetBoolAsync("smtp.useSsl", SmtpUseSsl, cancellationToken);
            await _settings.SetAsync("smtp.username", SmtpUsername.Trim(), cancellationToken);
            await _settings.SetAsync("smtp.fromAddress", SmtpFromAddress.Trim(), cancellationToken);
            await _settings.SetAsync("smtp.fromName", SmtpFromName.Trim(), cancellationToken);

            // a blank password box means "keep what is stored", never "erase it".
            if (!string.IsNullOrEmpty(SmtpPassword))
            {
                // The password goes through SetSecretAsync, unlike the other keys, and the box is
                // cleared afterwards.
                await _settings.SetSecretAsync("smtp.password", SmtpPassword, cancellationToken);
                SmtpPassword = string.Empty;
                HasStoredSmtpPassword = true;
                OnPropertyChanged(nameof(PasswordHint));
            }

            ShowMailSavedConfirmation = true;
        }, "The mail server settings could not be saved.");

    [RelayCommand]
    private Task ForgetPasswordAsync(CancellationToken cancellationToken) =>
        RunGuardedAsync(async () =>
        {
            // Clears the stored value, the flag and the box together, so the hint switches back to
            // its default text.
            await _settings.RemoveAsync("smtp.password", cancellationToken);
            HasStoredSmtpPassword = false;
            SmtpPassword = string.Empty;
            OnPropertyChanged(nameof(PasswordHint));
        }, "The stored password could not be removed.");

    [RelayCommand]
    private void RevealDatabase()
    {
        // Called first so that the folder exists before the file manager is asked to open it.
        _paths.EnsureCreated();

        var target = _paths.DataDirectory;
        // Picks the folder-opening program for the current platform, with xdg-open as the fallback
        // for any other system.
        var (program, argument) = OperatingSystem.IsWindows()
            ? ("explorer.exe", target)
            : OperatingSystem.IsMacOS()
                ? ("open", target)
                : ("xdg-open", target);

        try
        {
            // Clears any earlier message so that an old failure is not left showing after a
            // successful open.
            ErrorMessage = null;
            // With shell execution off, ArgumentList passes the path as one argument, so a path
            // containing spaces is not split.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(program)
            {
                UseShellExecute = false,
                ArgumentList = { argument },
            });
        }
        catch (Exception exception) when (exception is System.ComponentModel.Win32Exception or FileNotFoundException)
        {
            // A missing program ends up here; the message includes the folder path so it can still
            // be found by hand.
            Log.Warning("SettingsViewModel", "No file manager available to reveal the data folder.", exception);
            ErrorMessage = "Could not open a file manager. The folder is " + _paths.DataDirectory;
        }
    }

    /// <summary>
    /// Turns "  " into null and " Austin " into "Austin".
    /// </summary>
    private static string? NullIfBlank(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// Only edits to the legal name and the display name hide the save confirmation.
    /// </summary>
    partial void OnLegalNameChanged(string value) => ShowSavedConfirmation = false;

    partial void OnDisplayNameChanged(string value) => ShowSavedConfirmation = false;

    partial void OnUpdateChecksAllowedChanged(bool value)
    {
        // Ignores changes made while loading, so the value just read is not written back to the
        // store.
        if (_loadingSettings)
        {
            return;
        }

        // The save runs without being awaited and with no cancellation token; a failure is
        // reported through the guarded runner's message.
        _ = RunGuardedAsync(() => _settings.SetBoolAsync("updates.allowed", value, default), "The update preference could not be saved.");
    }
}
