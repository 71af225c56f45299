using System.Text.Json;
using SyviNia.Core.Abstractions;

namespace SyviNia.Data.Infrastructure;

/// <summary>The settings file that ships beside the program (syvinia.settings.json).</summary>
public sealed record AppConfig : IAppConfig
{
    public const string FileName = "syvinia.settings.json";

    public string UpdateFeedUrl { get; init; } = string.Empty;

    public string UpdateChannel { get; init; } = "stable";

    public TimeSpan UpdateCheckInterval { get; init; } = TimeSpan.FromDays(1);

    /// <summary>Reads the file; a missing one gives the defaults, and an unreadable one is logged and the defaults stand.</summary>
    public static AppConfig Load(string? path = null, IAppLog? log = null)
    {
        path ??= Path.Combine(AppContext.BaseDirectory, FileName);
        if (!File.Exists(path))
        {
            return new AppConfig();
        }

        try
        {
            return JsonSerializer.Deserialize<AppConfig>(File.ReadAllText(path)) ?? new AppConfig();
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            log?.Warning("AppConfig", $"The settings file {path} could not be read; the defaults stand.", ex);
            return new AppConfig();
        }
    }
}
