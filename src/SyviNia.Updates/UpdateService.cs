/*
 * Checks a release feed for a newer version and downloads the installer it names. CheckAsync
 * builds a manifest query from the configured feed address, channel and running version. It then
 * parses the reply, checks the manifest's signature, confirms the channel, and compares versions.
 * DownloadAsync streams the installer into an Updates folder under the data directory and reports
 * progress. It then hashes the file and deletes it if the hash differs from the manifest's.
 * DownloadAsync does not check the manifest's signature itself, and one HttpClient serves both
 * calls until Dispose.
 */
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using SyviNia.Core.Abstractions;

namespace SyviNia.Updates;

/// <summary>
/// The seller's update service. It checks the release feed for a newer version, downloads
/// the installer into the data store, and refuses to keep anything that fails verification.
/// </summary>
public sealed class UpdateService : IUpdateService, IDisposable
{
    private readonly HttpClient _http;
    private readonly IAppConfig _config;
    private readonly IAppPaths _paths;
    private readonly IAppLog _log;
    private readonly ReleaseSignature _signature;

    public UpdateService(
        IAppConfig config,
        IAppPaths paths,
        IAppLog log,
        ReleaseSignature? signature = null,
        HttpMessageHandler? handler = null)
    {
        _config = config;
        _paths = paths;
        _log = log;
        _signature = signature ?? new ReleaseSignature();
        // With disposeHandler set to true, a handler passed in is disposed along with the client,
        // so the caller must not reuse it.
        _http = handler is null ? new HttpClient() : new HttpClient(handler, disposeHandler: true);
        _http.Timeout = TimeSpan.FromMinutes(5);
        _http.DefaultRequestHeaders.UserAgent.ParseAdd("SyviNia-Updater");
    }

    public bool IsAvailable => !string.IsNullOrWhiteSpace(_config.UpdateFeedUrl) && _signature.CanVerify;

    public async Task<UpdateCheckResult> CheckAsync(string currentVersion, CancellationToken cancellationToken = default)
    {
        if (!IsAvailable)
        {
            return UpdateCheckResult.NotConfigured();
        }

        // Trailing slashes are trimmed from the feed address so the path does not start with a
        // double slash. Channel and version are escaped as query values.
        var url = $"{_config.UpdateFeedUrl.TrimEnd('/')}/api/v1/manifest" +
                  $"?channel={Uri.EscapeDataString(_config.UpdateChannel)}&version={Uri.EscapeDataString(currentVersion)}";

        try
        {
            var body = await _http.GetStringAsync(url, cancellationToken);
            var manifest = UpdateManifest.Parse(body);
            if (manifest is null)
            {
                _log.Warning("UpdateService", "The update service returned something unreadable.");
                return UpdateCheckResult.Failed("The update service returned something unreadable.");
            }

            // The signature is checked over the payload before the manifest's channel or version
            // is relied on.
            if (!_signature.Verify(manifest.Payload, manifest.Signature))
            {
                _log.Error("UpdateService", "An update manifest failed signature verification. Ignored.");
                return UpdateCheckResult.Failed("The update could not be verified as genuine, so it was ignored.");
            }

            // Channel names match regardless of case, so "Stable" and "stable" are treated as
            // equal.
            if (!string.Equals(manifest.Channel, _config.UpdateChannel, StringComparison.OrdinalIgnoreCase))
            {
                return UpdateCheckResult.Failed("The update service answered for the wrong channel.");
            }

            // If either version cannot be parsed, IsNewer returns false and the result is UpToDate
            // rather than Failed.
            return IsNewer(manifest.Version, currentVersion)
                ? UpdateCheckResult.Available(manifest)
                : UpdateCheckResult.UpToDate();
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            // Only HttpRequestException and TaskCanceledException are caught here, which covers
            // both caller cancellation and the client timeout. Any other exception reaches the
            // caller.
            _log.Info("UpdateService", "Update check did not complete: " + ex.Message);
            return UpdateCheckResult.Failed("Could not reach the update service.");
        }
    }

    public async Task<string> DownloadAsync(UpdateManifest manifest, IProgress<double>? progress = null, CancellationToken cancellationToken = default)
    {
        var directory = Path.Combine(_paths.DataDirectory, "Updates");
        Directory.CreateDirectory(directory);
        // The name comes from the manifest version, and File.Create below overwrites an earlier
        // download of the same version.
        var destination = Path.Combine(directory, "SyviNiaSetup-" + manifest.Version + ".exe");

        using var response = await _http.GetAsync(manifest.DownloadUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        response.EnsureSuccessStatusCode();

        // The Content-Length header wins. The manifest's size is used only when the header is
        // absent.
        var total = response.Content.Headers.ContentLength ?? manifest.SizeBytes;

        // The stream and file are closed when this block ends, so the file is complete and
        // unlocked before it is hashed.
        await using (var source = await response.Content.ReadAsStreamAsync(cancellationToken))
        {
            await using var file = File.Create(destination);
            var buffer = new byte[81920];
            long copied = 0;
            int read;
            while ((read = await source.ReadAsync(buffer, cancellationToken)) > 0)
            {
                await file.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
                copied += read;
                // With no usable total (zero or less), the copy still runs but no progress is
                // reported.
                if (total > 0)
                {
                    // Capped at 1.0, so a body larger than the expected total cannot report more
                    // than 100%.
                    progress?.Report(Math.Min(1.0, (double)copied / total));
                }
            }
        }

        // The hash the signed manifest promised is checked before the file is ever run.
        var actual = await ComputeSha256Async(destination, cancellationToken);
        if (!string.Equals(actual, manifest.Sha256, StringComparison.OrdinalIgnoreCase))
        {
            // The mismatched file is removed before the exception, so no unverified installer is
            // left behind.
            File.Delete(destination);
            _log.Error("UpdateService", "Downloaded installer hash mismatch for " + manifest.Version + ".");
            throw new InvalidOperationException("The download did not match what the signed release said it should be, so it was discarded.");
        }

        _log.Info("UpdateService", "Downloaded and verified " + manifest.Version + ".");
        return destination;
    }

    public void Dispose()
    {
        _http.Dispose();
    }

    private static async Task<string> ComputeSha256Async(string path, CancellationToken cancellationToken)
    {
        await using var file = File.OpenRead(path);
        var hash = await SHA256.HashDataAsync(file, cancellationToken);
        // Lowercase hex; the comparison ignores case anyway.
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    internal static bool IsNewer(string candidate, string current)
    {
        var newer = ParseVersion(candidate);
        var older = ParseVersion(current);
        return newer is not null && older is not null && newer > older;
    }

    /// <summary>The shell's assembly version, for handing to the service.</summary>
    public static string CurrentVersion(Assembly assembly)
    {
        var version = assembly.GetName().Version;
        return version is null
            ? "0.0.0"
            : string.Create(CultureInfo.InvariantCulture,
                $"{version.Major}.{version.Minor}.{version.Build}");
    }

    internal static Version? ParseVersion(string value)
    {
        // Anything after '-' or '+' is dropped, so "1.4.0-beta+7" parses as 1.4.0 and is not newer
        // than 1.4.0. Version ranks 1.4.0 above 1.4, because a missing build part counts as lower.
        var head = value.Split('-', '+')[0].Trim();
        return Version.TryParse(head, out var parsed) ? parsed : null;
    }
}
