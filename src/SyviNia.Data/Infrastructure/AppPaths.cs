/*
 * Derives every path from one root folder under the user's local application data. EnsureCreated
 * makes the folders, and the log folder's name is taken from RollingFileLog so both classes point
 * at the same place.
 */
using SyviNia.Core.Abstractions;

namespace SyviNia.Data.Infrastructure;

/// <summary>A SyviNia folder in the user's local data folder: the database, Exports and Logs.</summary>
public sealed class AppPaths : IAppPaths
{
    /// <summary>
    /// DoNotVerify returns the path even when the folder does not exist yet.
    /// </summary>
    public string DataDirectory { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
        "SyviNia");

    public string DatabaseFilePath => Path.Combine(DataDirectory, "syvinia.db");

    public string ExportsDirectory => Path.Combine(DataDirectory, "Exports");

    public string LogsDirectory => Path.Combine(DataDirectory, RollingFileLog.FolderName);

    public void EnsureCreated()
    {
        Directory.CreateDirectory(DataDirectory);
        Directory.CreateDirectory(ExportsDirectory);
        Directory.CreateDirectory(LogsDirectory);
    }
}
