namespace SyviNia.Core.Abstractions;

/// <summary>Key/value settings kept in the database; secret values are stored protected.</summary>
public interface IAppSettingsService
{
    Task<string?> GetAsync(string key, CancellationToken cancellationToken = default);

    Task SetAsync(string key, string value, CancellationToken cancellationToken = default);

    /// <summary>Refuses with <see cref="PlatformNotSupportedException"/> where secrets cannot be protected.</summary>
    Task SetSecretAsync(string key, string value, CancellationToken cancellationToken = default);

    Task RemoveAsync(string key, CancellationToken cancellationToken = default);

    Task<bool> GetBoolAsync(string key, bool fallback = false, CancellationToken cancellationToken = default);

    Task SetBoolAsync(string key, bool value, CancellationToken cancellationToken = default);
}
