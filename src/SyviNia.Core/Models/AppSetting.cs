namespace SyviNia.Core.Models;

/// <summary>
/// One key/value entry of app configuration. Values live in the database so a non-developer can
/// change them from the Settings page without editing any file.
/// </summary>
public sealed class AppSetting
{
    public required string Key { get; set; }

    /// <summary>
    /// Stored as text whatever the setting holds; callers parse it.
    /// </summary>
    public required string Value { get; set; }

    /// <summary>True for values that should be redacted by the app before they are displayed.</summary>
    public bool IsSecret { get; set; }
}
