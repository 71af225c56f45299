namespace SyviNia.Core.Abstractions;

/// <summary>How much a log entry matters.</summary>
public enum LogLevel
{
    Info,
    Warning,
    Error,
}

/// <summary>The program's log. Implementations write one entry per call and never throw.</summary>
public interface IAppLog
{
    void Write(LogLevel level, string area, string message, Exception? exception = null);

    void Info(string area, string message, Exception? exception = null) => Write(LogLevel.Info, area, message, exception);

    void Warning(string area, string message, Exception? exception = null) => Write(LogLevel.Warning, area, message, exception);

    void Error(string area, string message, Exception? exception = null) => Write(LogLevel.Error, area, message, exception);
}
