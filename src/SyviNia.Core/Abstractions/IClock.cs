namespace SyviNia.Core.Abstractions;

/// <summary>The current time, behind a seam so dates can be fixed in tests.</summary>
public interface IClock
{
    DateTimeOffset Now { get; }

    DateOnly Today { get; }
}
