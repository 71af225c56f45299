namespace SyviNia.Updates;

/// <summary>
/// Checks the SyviNia release feed, verifies what it finds, and downloads the
/// installer. Only one job: keep the seller's copy of the application current.
/// Knows nothing about the shell's messages, panels, or window; the shell calls it.
/// </summary>
public interface IUpdateService
{
    /// <summary>False until a feed address and a release-signing key have both been configured.
    /// Until then the shell must show the calm "not configured" message, not a red error.</summary>
    bool IsAvailable { get; }

    /// <summary>
    /// Returns NotConfigured while IsAvailable is false. Unreachable services and unverified or
    /// wrong-channel answers come back as a failed result rather than an exception.
    /// </summary>
    Task<UpdateCheckResult> CheckAsync(string currentVersion, CancellationToken cancellationToken = default);

    /// <summary>Downloads the installer and verifies it against the manifest's SHA-256.
    /// A file that does not match is deleted and never returned.</summary>
    Task<string> DownloadAsync(UpdateManifest manifest, IProgress<double>? progress = null, CancellationToken cancellationToken = default);
}
