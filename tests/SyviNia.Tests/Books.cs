using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using SyviNia.Core.Abstractions;
using SyviNia.Data;

// Every test points the data folder (XDG_DATA_HOME) at a fresh folder of its own, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyviNia.Tests;

/// <summary>A fresh data folder and the program's data container over it, initialised.</summary>
internal sealed class Books : IAsyncDisposable
{
    private Books(string folder, ServiceProvider services)
    {
        Folder = folder;
        Services = services;
    }

    public string Folder { get; }

    public ServiceProvider Services { get; }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>Points the data folder at a new temporary one; <paramref name="build"/> makes the container (the data part alone by default).</summary>
    public static async Task<Books> OpenAsync(Func<ServiceProvider>? build = null)
    {
        var folder = Directory.CreateTempSubdirectory("syvinia-test-").FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        var services = build?.Invoke() ?? new ServiceCollection().AddSyviNiaData().BuildServiceProvider();
        await services.GetRequiredService<IDatabaseInitializer>().InitializeAsync();
        return new Books(folder, services);
    }

    public async ValueTask DisposeAsync()
    {
        await Services.DisposeAsync();
        SqliteConnection.ClearAllPools();
        Directory.Delete(Folder, recursive: true);
    }
}
