using Avalonia;
using Avalonia.Logging;
using SyviNia.App.Composition;
using SyviNia.App.Infrastructure;
using SyviNia.App.Services;
using SyviNia.Core.Abstractions;
using SyviNia.Core.Services;

namespace SyviNia.App;

internal sealed class Program
{
    private static IAppLog? _log;

    private static string AppVersion => typeof(Program).Assembly.GetName().Version?.ToString() ?? "unknown";

    // Initialization code. Don't use any Avalonia, third-party APIs or any
    // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
    // yet and stuff might break.
    [STAThread]
    public static void Main(string[] args)
    {
        // Runs before the self-test branch, so both paths use the same culture.
        AppCulture.Apply();

        // Only an exact single "--selftest" argument takes this path; it returns before the log
        // and crash handler exist, so its output goes only to the console.
        if (args is { Length: 1 } && args[0] == "--selftest")
        {
            Environment.ExitCode = SelfTest();
            return;
        }

        // The log must exist before BuildAvaloniaApp, which only routes Avalonia's messages to it
        // when _log is set.
        _log = ServiceRegistration.CreateLog();
        CrashHandler.Install(_log);
        _log.Info("Startup", $"SyviNia {AppVersion} starting.");

        try
        {
            BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
            _log.Info("Shutdown", "Exited normally.");
        }
        catch (Exception ex)
        {
            // Whatever `StartWithClassicDesktopLifetime` didn't already contain — a build
            // failure, or the `OnFrameworkInitializationCompleted` exception it re-throws —
            // gets recorded here instead of vanishing: a GUI app has no console to show it,
            // so the log is the only trace left.
            _log.Error("Startup", "The application failed to start.", ex);
            // A nonzero exit code tells whatever launched the app that startup failed.
            Environment.ExitCode = 1;
        }
    }

    // UI-free launch health check: proves the database initializes and the company data
    // can be queried without ever showing a window.
    private static int SelfTest()
    {
        try
        {
            // The container is disposed when this method returns. Initialization must run before
            // the onboarding query touches the database. The return value becomes the exit code: 0
            // passed, 1 failed.
            using var services = ServiceRegistration.BuildServiceProvider();
            ((IDatabaseInitializer)services.GetService(typeof(IDatabaseInitializer))!).InitializeAsync().GetAwaiter().GetResult();
            ((ICompanyService)services.GetService(typeof(ICompanyService))!).NeedsOnboardingAsync().GetAwaiter().GetResult();
            Console.WriteLine("SyviNia self-test passed.");
            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine($"SyviNia self-test failed: {ex}");
            return 1;
        }
    }

    public static AppBuilder BuildAvaloniaApp()
    {
        var builder = AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont();
        if (_log is not null)
        {
            // Started: show Avalonia's messages in the log file instead of discarding them.
            Logger.Sink = new AvaloniaLogBridge(_log);
        }
        else
        {
            // No app log (e.g. the designer called this directly): fall back to trace output.
            builder = builder.LogToTrace();
        }
        return builder;
    }
}
