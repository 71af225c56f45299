using Avalonia.Logging;
using SyviNia.Core.Abstractions;
using LogLevel = SyviNia.Core.Abstractions.LogLevel;

namespace SyviNia.App.Infrastructure;

/// <summary>Avalonia's log sink, writing its warnings and errors (binding errors among them) into the app log.</summary>
public sealed class AvaloniaLogBridge(IAppLog log) : ILogSink
{
    public bool IsEnabled(LogEventLevel level, string area) => level >= LogEventLevel.Warning;

    public void Log(LogEventLevel level, string area, object? source, string messageTemplate) =>
        Log(level, area, source, messageTemplate, []);

    public void Log(LogEventLevel level, string area, object? source, string messageTemplate, params object?[] propertyValues)
    {
        if (!IsEnabled(level, area))
        {
            return;
        }

        var message = messageTemplate;
        foreach (var value in propertyValues)
        {
            // Fills the template's {Name} holes in order, as Avalonia's own trace sink does.
            var start = message.IndexOf('{', StringComparison.Ordinal);
            var end = start < 0 ? -1 : message.IndexOf('}', start);
            if (end < 0)
            {
                break;
            }

            message = message[..start] + value + message[(end + 1)..];
        }

        log.Write(level >= LogEventLevel.Error ? LogLevel.Error : LogLevel.Warning, "Avalonia." + area, $"{message} ({source?.GetType().Name})");
    }
}
