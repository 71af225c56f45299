using SyviNia.Core.Abstractions;

namespace SyviNia.App.Infrastructure;

/// <summary>Sends exceptions nothing caught to the log, so a crash leaves a trace.</summary>
public static class CrashHandler
{
    public static void Install(IAppLog log)
    {
        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
            log.Error("Crash", "An unhandled exception ended the program.", args.ExceptionObject as Exception);
        TaskScheduler.UnobservedTaskException += (_, args) =>
        {
            log.Error("Crash", "A background task failed and nobody observed it.", args.Exception);
            args.SetObserved();
        };
    }
}
