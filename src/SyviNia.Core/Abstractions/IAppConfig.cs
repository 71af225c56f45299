namespace SyviNia.Core.Abstractions;

/// <summary>The settings that ship with the program, read from its settings file.</summary>
public interface IAppConfig
{
    /// <summary>The release feed's address; empty when the program has none.</summary>
    string UpdateFeedUrl { get; }

    string UpdateChannel { get; }

    TimeSpan UpdateCheckInterval { get; }
}
