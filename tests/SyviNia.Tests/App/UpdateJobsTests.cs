/*
 * Runs the update banner and update service against a feed address written into the settings file
 * beside the test binaries, and restores that file after each test that changes it. Tests read the
 * outcome from the banner's state, the stored settings "updates.allowed" and "updates.lastCheck",
 * and the text of the rolling log files. One test builds UpdateService by hand with a feed object
 * and that object's public key, so a download and its hash check can be followed.
 */
using SyviNia.App.Composition;
using SyviNia.App.ViewModels;
using SyviNia.App.ViewModels.Pages;
using Avalonia.Headless.XUnit;
using SyviNia.Core.Abstractions;
using SyviNia.Core.Models;
using SyviNia.Core.Services;
using SyviNia.Data.Infrastructure;
using SyviNia.Tests.Updates;
using SyviNia.Updates;

namespace SyviNia.Tests.App;

/// <summary>Update checks through the banner, with the program's settings file pointed at a feed.</summary>
public sealed class UpdateJobsTests
{
    /// <summary>
    /// WithFeedAsync edits and then restores the settings file beside the test's binaries.
    /// </summary>
    private static readonly string SettingsFile = Path.Combine(AppContext.BaseDirectory, AppConfig.FileName);

    /// <summary>Points the shipped settings file at <paramref name="feedUrl"/> for one test, then puts it back.</summary>
    private static async Task<T> WithFeedAsync<T>(string feedUrl, Func<Task<T>> test)
    {
        // The original text is kept so the finally block can write it back even when the test
        // throws.
        var shipped = await File.ReadAllTextAsync(SettingsFile);
        try
        {
            // Only an empty UpdateFeedUrl entry written with exactly this spacing is replaced; any
            // other text is written back unchanged and leaves no feed set.
            await File.WriteAllTextAsync(SettingsFile, shipped.Replace("\"UpdateFeedUrl\": \"\"", $"\"UpdateFeedUrl\": \"{feedUrl}\""));
            return await test();
        }
        finally
        {
            await File.WriteAllTextAsync(SettingsFile, shipped);
        }
    }

    /// <summary>
    /// Reads the feed address from SYVINIA_FEED_URL and throws InvalidOperationException when the
    /// variable is unset, which fails the test before any books open.
    /// </summary>
    private static string StandIn => Environment.GetEnvironmentVariable("SYVINIA_FEED_URL")
        ?? throw new InvalidOperationException("The release-feed stand-in is not running (see .ci/run).");

    /// <summary>
    /// Joins the text of every file in the log folder under the data directory, so assertions can
    /// search all log output at once.
    /// </summary>
    private static string LogText(Books books) =>
        string.Concat(Directory.GetFiles(Path.Combine(books.Get<IAppPaths>().DataDirectory, RollingFileLog.FolderName)).Select(File.ReadAllText));

    [Fact]
    public async Task With_no_feed_configured_nothing_asks_and_settings_offer_no_checks()
    {
        await using var books = await Books.OpenAsync(ServiceRegistration.BuildServiceProvider);
        var banner = books.Get<UpdateBannerViewModel>();
        await banner.InitializeAsync();
        // With no feed configured, the banner stays hidden and never asks permission.
        Assert.False(banner.IsVisible);
        var settings = books.Get<SettingsViewModel>();
        await settings.LoadAsync();
        Assert.False(settings.CanCheckForUpdates);
    }

    [Fact]
    public async Task The_banner_asks_a_decline_is_kept_and_an_allowed_check_refuses_the_stand_ins_manifest()
    {
        await WithFeedAsync(StandIn, async () =>
        {
            await using var books = await Books.OpenAsync(ServiceRegistration.BuildServiceProvider);
            var banner = books.Get<UpdateBannerViewModel>();
            await banner.InitializeAsync();
            // With a feed set and no stored choice, the banner first asks permission.
            Assert.True(banner.IsAskingPermission);
            await banner.DeclineChecksCommand.ExecuteAsync(null);
            Assert.False(banner.IsVisible);
            // A default of true is passed, so reading false proves the decline was stored.
            Assert.False(await books.Get<IAppSettingsService>().GetBoolAsync("updates.allowed", true));

            // Removing the stored choice makes the next initialise ask again, so the check can be
            // allowed.
            await books.Get<IAppSettingsService>().RemoveAsync("updates.allowed");
            await banner.InitializeAsync();
            await banner.AllowChecksCommand.ExecuteAsync(null);
            // Allowing runs a check at once. The manifest fails signature verification, so no
            // update is offered and the reason goes to the log.
            Assert.Null(banner.Available);
            Assert.Contains("failed signature verification", LogText(books));

            // A later start inside the interval does not ask the feed again.
            var lastCheck = await books.Get<IAppSettingsService>().GetAsync("updates.lastCheck");
            // lastCheck is read before and after the second start, and equal values mean no new
            // check was recorded.
            using var later = ServiceRegistration.BuildServiceProvider();
            await ((UpdateBannerViewModel)later.GetService(typeof(UpdateBannerViewModel))!).InitializeAsync();
            Assert.Equal(lastCheck, await books.Get<IAppSettingsService>().GetAsync("updates.lastCheck"));
            return true;
        });
    }

    [Fact]
    public async Task A_feed_that_cannot_be_reached_is_logged_calmly()
    {
        // The test treats this address as unreachable. Checks are allowed up front so initialise
        // goes straight to the check.
        await WithFeedAsync("http://127.0.0.1:9", async () =>
        {
            await using var books = await Books.OpenAsync(ServiceRegistration.BuildServiceProvider);
            await books.Get<IAppSettingsService>().SetBoolAsync("updates.allowed", true);
            var banner = books.Get<UpdateBannerViewModel>();
            await banner.InitializeAsync();
            // The failure keeps the banner hidden and is logged at Info level under the banner's
            // name.
            Assert.False(banner.IsVisible);
            Assert.Contains("[Info] UpdateBannerViewModel: Could not reach the update service.", LogText(books));
            return true;
        });
    }

    [AvaloniaFact]
    public async Task A_start_with_a_check_due_does_not_wait_on_the_feed()
    {
        await WithFeedAsync("http://127.0.0.1:9", async () =>
        {
            await using var books = await Books.OpenAsync(ServiceRegistration.BuildServiceProvider);
            // A company is saved so the main window's start is not held at first-run setup.
            await books.Get<ICompanyService>().SaveAsync(new Company { LegalName = "Birch Studio LLC", DisplayName = "Birch Studio" });
            await books.Get<IAppSettingsService>().SetBoolAsync("updates.allowed", true);

            // App blocks the UI thread on this while it builds the window.
            Assert.True(books.Get<MainWindowViewModel>().InitializeAsync().Wait(TimeSpan.FromSeconds(10)));
            return true;
        });
    }

    [Fact]
    public async Task An_offer_signed_by_a_trusted_key_downloads_checks_its_hash_and_says_where_it_saved()
    {
        await WithFeedAsync("http://feed.test", async () =>
        {
            await using var books = await Books.OpenAsync(ServiceRegistration.BuildServiceProvider);
            var feed = new SignedFeed();
            // UpdateService gets the configured settings, paths and log, a signature check built
            // on the feed object's own public key, and the feed object itself.
            var service = new UpdateService(books.Get<IAppConfig>(), books.Get<IAppPaths>(), books.Get<IAppLog>(), new ReleaseSignature(feed.PublicKey), feed);
            // Each call builds a new banner over the same service and settings, as a fresh start
            // would.
            UpdateBannerViewModel Banner() => new(service, books.Get<IAppSettingsService>(), books.Get<IAppConfig>(), books.Get<IClock>(), books.Get<IAppLog>());

            // A manifest for 99.0.0 on the stable channel; allowing checks then offers it with its
            // notes.
            feed.Manifest = feed.Envelope("stable", "99.0.0");
            var banner = Banner();
            await banner.InitializeAsync();
            await banner.AllowChecksCommand.ExecuteAsync(null);
            Assert.Equal(("SyviNia 99.0.0 is available.", "Faster"), (banner.AvailableText, banner.ReleaseNotes));
            await banner.InstallCommand.ExecuteAsync(null);
            // Install carries on after the command returns, so the test polls until the download
            // progress reaches 1.
            await Eventually.TrueAsync(() => banner.DownloadProgress == 1d);
            var installer = Path.Combine(books.Get<IAppPaths>().DataDirectory, "Updates", "SyviNiaSetup-99.0.0.exe");
            Assert.Equal($"Downloaded to {installer}. Run it to finish updating.", banner.StatusMessage);

            // This envelope is given an explicit hash that the downloaded file is expected not to
            // match.
            feed.Manifest = feed.Envelope("stable", "99.0.1", new string('0', 64));
            // Clearing the last check time lets the new banner check the feed again at once.
            await books.Get<IAppSettingsService>().RemoveAsync("updates.lastCheck");
            var tampered = Banner();
            await tampered.InitializeAsync();
            await tampered.InstallCommand.ExecuteAsync(null);
            // The mismatch is reported as "did not match", and no installer file is left for
            // 99.0.1.
            Assert.Contains("did not match", tampered.StatusMessage);
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(installer)!, "SyviNiaSetup-99.0.1.exe")));
            return true;
        });
    }
}
