namespace SyviNia.Updates;

/// <summary>
/// Each check ends in exactly one outcome. Failures are values here, not exceptions.
/// </summary>
public enum UpdateOutcome
{
    /// <summary>No newer version than what is running.</summary>
    UpToDate,
    /// <summary>A newer version exists and its signature checked out.</summary>
    UpdateAvailable,
    /// <summary>Could not reach the feed, or the answer did not verify. Treated calmly.</summary>
    CheckFailed,
    /// <summary>No feed address or signing key is configured yet.</summary>
    NotConfigured
}
