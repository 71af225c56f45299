/*
 * Stores named string settings, opening a fresh context from the factory for every call. Secret
 * values pass through the protector on the way in and out, and each row's IsSecret flag tells
 * GetAsync whether to unprotect. The boolean helpers sit on top of the plain string get and set,
 * and every write goes through the WriteAsync upsert.
 */
using System.Globalization;
using SyviNia.Core.Abstractions;
using SyviNia.Core.Models;
using SyviNia.Core.Services;
using Microsoft.EntityFrameworkCore;

namespace SyviNia.Data.Services;

public sealed class AppSettingsService : IAppSettingsService
{
    private readonly IDbContextFactory<SyviNiaDbContext> _contextFactory;
    private readonly ISecretProtector _protector;

    public AppSettingsService(IDbContextFactory<SyviNiaDbContext> contextFactory,
                              ISecretProtector protector)
    {
        _contextFactory = contextFactory;
        _protector = protector;
    }

    public async Task<string?> GetAsync(string key, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        var value = await context.AppSettings.AsNoTracking()
            .FirstOrDefaultAsync(s => s.Key == key, cancellationToken);
        // A missing key gives null, which GetBoolAsync then replaces with its fallback.
        if (value is null) return null;

        return value.IsSecret ? _protector.Unprotect(value.Value) : value.Value;
    }

    public Task SetAsync(string key, string value, CancellationToken cancellationToken = default) =>
        WriteAsync(key, value, isSecret: false, cancellationToken);

    public Task SetSecretAsync(string key, string value, CancellationToken cancellationToken = default)
    {
        // This check runs before anything is protected, so on an unsupported platform any stored
        // value stays as it was.
        if (!_protector.IsSupported)
            throw new PlatformNotSupportedException("This platform cannot store secrets securely, so the password was not saved.");

        return WriteAsync(key, _protector.Protect(value), isSecret: true, cancellationToken);
    }

    public async Task RemoveAsync(string key, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // Runs as one delete statement without loading rows; a key that does not exist deletes
        // nothing and raises no error.
        await context.AppSettings.Where(s => s.Key == key)
            .ExecuteDeleteAsync(cancellationToken);
    }

    public async Task<bool> GetBoolAsync(string key, bool fallback, CancellationToken cancellationToken = default)
    {
        var raw = await GetAsync(key, cancellationToken);
        // bool.TryParse ignores case, so "true" and "True" both parse, while null or text such as
        // "yes" gives the fallback.
        return bool.TryParse(raw, out var parsed) ? parsed : fallback;
    }

    public Task SetBoolAsync(string key, bool value, CancellationToken cancellationToken = default) =>
        SetAsync(key, value.ToString(CultureInfo.InvariantCulture), cancellationToken);

    private async Task WriteAsync(string key, string value, bool isSecret, CancellationToken cancellationToken)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        var setting = await context.AppSettings
            .FirstOrDefaultAsync(s => s.Key == key, cancellationToken);

        // Updating an existing row also overwrites IsSecret, so a plain SetAsync on a key that
        // held a secret stores the new value unprotected.
        if (setting is null)
            context.AppSettings.Add(new AppSetting { Key = key, Value = value, IsSecret = isSecret });
        else
        {
            setting.Value = value;
            setting.IsSecret = isSecret;
        }

        await context.SaveChangesAsync(cancellationToken);
    }
}
