/*
 * Drives an update banner. At startup it returns at once unless updates are available. While no
 * permission answer is stored, it asks for one. If checks are allowed, it runs a check once the
 * configured interval has passed since the last recorded check. A found manifest goes into
 * Available, which shows the banner. Installing downloads the update, copies the updater folder
 * beside the installer, starts the updater with this process id and the app path, then raises
 * Shutdown. Failures land in StatusMessage, which keeps the banner visible until dismissed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviNia.Core.Abstractions;
using SyviNia.Core.Services;
using SyviNia.Updates;

namespace SyviNia.App.ViewModels;

public sealed partial class UpdateBannerViewModel : ViewModelBase
{
    private const string SettingKey = "updates.allowed";
    private const string LastCheckKey = "updates.lastCheck";

    private readonly IUpdateService _updates;
    private readonly IAppSettingsService _settings;
    private readonly IAppConfig _config;
    private readonly IClock _clock;
    private readonly IAppLog _log;

    public UpdateBannerViewModel(
        IUpdateService updates,
        IAppSettingsService settings,
        IAppConfig config,
        IClock clock,
        IAppLog log)
    {
        _updates = updates;
        _settings = settings;
        _config = config;
        _clock = clock;
        _log = log;
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsVisible))]
    private bool _isAskingPermission;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsVisible))]
    [NotifyPropertyChangedFor(nameof(AvailableText))]
    [NotifyPropertyChangedFor(nameof(ReleaseNotes))]
    private UpdateManifest? _available;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsVisible))]
    private string? _statusMessage;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private double _downloadProgress;

    /// <summary>
    /// Any one of the three states keeps the banner shown. Dismiss clears two of them but leaves
    /// IsAskingPermission untouched.
    /// </summary>
    public bool IsVisible => IsAskingPermission || Available is not null || StatusMessage is not null;

    public string AvailableText => Available is null ? string.Empty : $"SyviNia {Available.Version} is available.";

    public string? ReleaseNotes => Available?.Notes;

    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        if (!_updates.IsAvailable)
        {
            return;
        }

        // A missing setting means the user has never answered, so the prompt is shown and no check
        // runs yet.
        var answer = await _settings.GetAsync(SettingKey, cancellationToken);
        if (answer is null)
        {
            IsAskingPermission = true;
            return;
        }

        // bool.TryParse ignores case, so "True" is allowed; a value such as "yes" fails to parse
        // and counts as a refusal without asking again.
        if (!bool.TryParse(answer, out var allowed) || !allowed)
        {
            return;
        }

        if (await IsCheckDueAsync(cancellationToken))
        {
            await CheckAsync(cancellationToken);
        }
    }

    [RelayCommand]
    private async Task AllowChecksAsync(CancellationToken cancellationToken)
    {
        // Permission is saved before checking, so it stays recorded even if the check then throws.
        await _settings.SetBoolAsync(SettingKey, true, cancellationToken);
        IsAskingPermission = false;
        await CheckAsync(cancellationToken);
    }

    [RelayCommand]
    private async Task DeclineChecksAsync(CancellationToken cancellationToken)
    {
        await _settings.SetBoolAsync(SettingKey, false, cancellationToken);
        IsAskingPermission = false;
    }

    [RelayCommand]
    private void Dismiss()
    {
        Available = null;
        StatusMessage = null;
    }

    [RelayCommand]
    private async Task InstallAsync(CancellationToken cancellationToken)
    {
        // IsBusy blocks a second install while one is still downloading or launching.
        if (Available is null || IsBusy)
        {
            return;
        }

        IsBusy = true;
        try
        {
            // Progress captures the current synchronization context, so download reports reach
            // DownloadProgress through that context.
            var progress = new Progress<double>(value => DownloadProgress = value);
            var installerPath = await _updates.DownloadAsync(Available, progress, cancellationToken);

            var updaterExe = StageUpdater(Path.GetDirectoryName(installerPath)!);
            // Null means no updater ships beside the app or it could not be copied; the user then
            // gets the installer path to run by hand.
            if (updaterExe is null)
            {
                StatusMessage = $"Downloaded to {installerPath}. Run it to finish updating.";
                Available = null;
                return;
            }

            var appExe = Path.Combine(AppContext.BaseDirectory, "SyviNia.exe");
            var startInfo = new ProcessStartInfo(updaterExe)
            {
                ArgumentList = { "--installer", installerPath, "--wait-for", Environment.ProcessId.ToString(System.Globalization.CultureInfo.InvariantCulture), "--relaunch", appExe },
                UseShellExecute = false
            };
            Process.Start(startInfo);
            Shutdown?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception exception) when (exception is HttpRequestException or IOException or InvalidOperationException or TaskCanceledException)
        {
            _log.Error("UpdateBannerViewModel", "The update could not be installed.", exception);
            StatusMessage = exception.Message;
            Available = null;
        }
        finally
        {
            // Runs on every path, including the early return for a manual install and after
            // Shutdown is raised.
            IsBusy = false;
        }
    }

    public event EventHandler? Shutdown;

    private string? StageUpdater(string destinationDirectory)
    {
        var updaterSource = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "updater"));
        if (!Directory.Exists(updaterSource) || !File.Exists(Path.Combine(updaterSource, "SyviNia.Updater.exe")))
        {
            return null;
        }

        var stagedUpdater = Path.Combine(destinationDirectory, "updater");
        try
        {
            Directory.CreateDirectory(stagedUpdater);
            foreach (var file in Directory.EnumerateFiles(updaterSource, "*", SearchOption.AllDirectories))
            {
                // Keeps the subfolder layout, so updater\sub\a.dll is copied to the staged
                // updater\sub\a.dll.
                var target = Path.Combine(stagedUpdater, Path.GetRelativePath(updaterSource, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                // Overwriting lets a repeated install into the same download folder replace
                // earlier copies.
                File.Copy(file, target, overwrite: true);
            }

            return Path.Combine(stagedUpdater, "SyviNia.Updater.exe");
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            _log.Error("UpdateBannerViewModel", "The updater could not be staged.", exception);
            return null;
        }
    }

    private async Task CheckAsync(CancellationToken cancellationToken)
    {
        var current = UpdateService.CurrentVersion(typeof(UpdateBannerViewModel).Assembly);
        var result = await _updates.CheckAsync(current, cancellationToken);

        // The time is stored in round-trip "O" format whatever the outcome, so a failed check also
        // postpones the next one for a full interval.
        await _settings.SetAsync(LastCheckKey, _clock.Now.ToString("O", System.Globalization.CultureInfo.InvariantCulture), cancellationToken);

        switch (result.Outcome)
        {
            // Outcomes not listed change nothing except the stored time.
            case UpdateOutcome.UpdateAvailable:
                Available = result.Manifest;
                break;
            case UpdateOutcome.CheckFailed:
                _log.Info("UpdateBannerViewModel", result.Message ?? "Update check failed.");
                break;
        }
    }

    private async Task<bool> IsCheckDueAsync(CancellationToken cancellationToken)
    {
        var raw = await _settings.GetAsync(LastCheckKey, cancellationToken);
        // A missing or unparsable timestamp makes a check due.
        if (!DateTimeOffset.TryParse(raw, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out var lastCheck))
        {
            return true;
        }

        // With a 24-hour interval, a last check at 10:00 and now at 09:00 the next day gives 23
        // hours, so no check is due yet.
        return _clock.Now - lastCheck >= _config.UpdateCheckInterval;
    }
}
