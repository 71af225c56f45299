using SyviNia.Core.Abstractions;

namespace SyviNia.Data.Infrastructure;

/// <summary>The machine's clock, in local time.</summary>
public sealed class SystemClock : IClock
{
    public DateTimeOffset Now => DateTimeOffset.Now;

    public DateOnly Today => DateOnly.FromDateTime(DateTime.Now);
}
