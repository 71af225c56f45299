using System.Globalization;
using SyviNia.Core.Abstractions;

namespace SyviNia.Data.Infrastructure;

/// <summary>One log file a day in the data folder's Logs; files older than two weeks are pruned.</summary>
public sealed class RollingFileLog : IAppLog
{
    /// <summary>The log folder's name inside the data folder.</summary>
    public const string FolderName = "Logs";

    private const int DaysKept = 14;

    private readonly Lock _gate = new();
    private readonly string _directory;
    private DateOnly _pruned;

    public RollingFileLog(IAppPaths paths)
    {
        _directory = Path.Combine(paths.DataDirectory, FolderName);
    }

    public void Write(LogLevel level, string area, string message, Exception? exception = null)
    {
        var now = DateTime.Now;
        var line = $"{now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)} [{level}] {area}: {message}"
            + (exception is null ? string.Empty : Environment.NewLine + exception) + Environment.NewLine;

        lock (_gate)
        {
            try
            {
                Directory.CreateDirectory(_directory);
                File.AppendAllText(Path.Combine(_directory, $"syvinia-{now:yyyyMMdd}.log"), line);
                Prune(DateOnly.FromDateTime(now));
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // A log that cannot be written must not take the program down with it.
            }
        }
    }

    private void Prune(DateOnly today)
    {
        if (_pruned == today)
        {
            return;
        }

        _pruned = today;
        var cutoff = today.AddDays(-DaysKept).ToDateTime(TimeOnly.MinValue);
        foreach (var file in Directory.EnumerateFiles(_directory, "syvinia-*.log"))
        {
            if (File.GetLastWriteTime(file) < cutoff)
            {
                File.Delete(file);
            }
        }
    }
}
