namespace SyviNia.Core.Abstractions;

/// <summary>Brings the database up to date before anything reads it.</summary>
public interface IDatabaseInitializer
{
    Task InitializeAsync(CancellationToken cancellationToken = default);
}
