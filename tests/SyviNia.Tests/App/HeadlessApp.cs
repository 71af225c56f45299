/*
 * Builds the program's App on Avalonia's headless platform for the test assembly and routes
 * Avalonia's logging into a shared list, keeping only binding messages at Warning or above. A
 * separate helper polls a condition until it holds or a time limit passes, then asserts it.
 */
using Avalonia;
using Avalonia.Headless;
using Avalonia.Logging;

[assembly: AvaloniaTestApplication(typeof(SyviNia.Tests.App.HeadlessApp))]

namespace SyviNia.Tests.App;

/// <summary>The program's own App on Avalonia's headless platform, with binding errors collected.</summary>
public static class HeadlessApp
{
    public static List<string> BindingErrors { get; } = [];

    public static AppBuilder BuildAvaloniaApp()
    {
        // Logger.Sink is global, so the list gathers binding errors from every test in the run,
        // which is why each write is locked.
        Logger.Sink = new BindingErrorSink();
        return AppBuilder.Configure<SyviNia.App.App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }

    private sealed class BindingErrorSink : ILogSink
    {
        public bool IsEnabled(LogEventLevel level, string area) => level >= LogEventLevel.Warning && area == LogArea.Binding;

        public void Log(LogEventLevel level, string area, object? source, string messageTemplate) =>
            Log(level, area, source, messageTemplate, []);

        public void Log(LogEventLevel level, string area, object? source, string messageTemplate, params object?[] propertyValues)
        {
            if (IsEnabled(level, area))
            {
                lock (BindingErrors)
                {
                    BindingErrors.Add(messageTemplate + " " + string.Join(" | ", propertyValues));
                }
            }
        }
    }
}

/// <summary>Waits for work the view models start and do not await (their Saved handlers).</summary>
internal static class Eventually
{
    public static async Task TrueAsync(Func<bool> condition)
    {
        // 200 tries 25 ms apart allow about five seconds, and the closing assert makes a timeout
        // fail the test.
        for (var tries = 0; tries < 200 && !condition(); tries++)
        {
            await Task.Delay(25);
        }

        Assert.True(condition());
    }
}
