/*
 * Holds an update check's outcome as an immutable record, and each factory method pairs an
 * UpdateOutcome with only the data that outcome carries.
 */
namespace SyviNia.Updates;

/// <summary>The result of a non-fatal update check.</summary>
public sealed record UpdateCheckResult
{
    /// <summary>
    /// Marked required, so any instance built outside the factory methods must still set an
    /// outcome.
    /// </summary>
    public required UpdateOutcome Outcome { get; init; }

    /// <summary>
    /// Present when <see cref="Outcome"/> is <see cref="UpdateOutcome.UpdateAvailable"/>.
    /// </summary>
    public UpdateManifest? Manifest { get; init; }

    /// <summary>
    /// Only Failed and NotConfigured set this; the other factory methods leave it null.
    /// </summary>
    public string? Message { get; init; }

    public static UpdateCheckResult UpToDate() =>
        new() { Outcome = UpdateOutcome.UpToDate };

    public static UpdateCheckResult Available(UpdateManifest manifest) =>
        new() { Outcome = UpdateOutcome.UpdateAvailable, Manifest = manifest };

    public static UpdateCheckResult Failed(string message) =>
        new() { Outcome = UpdateOutcome.CheckFailed, Message = message };

    public static UpdateCheckResult NotConfigured() =>
        new() { Outcome = UpdateOutcome.NotConfigured, Message = "This build has no update service configured." };
}
