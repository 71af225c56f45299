namespace SyviNia.Core.Abstractions;

/// <summary>Where the program keeps its database, exports and logs.</summary>
public interface IAppPaths
{
    string DataDirectory { get; }

    string DatabaseFilePath { get; }

    string ExportsDirectory { get; }

    /// <summary>Creates the folders above if they are missing.</summary>
    void EnsureCreated();
}
