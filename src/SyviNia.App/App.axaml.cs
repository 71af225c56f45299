using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using SyviNia.App.Composition;
using SyviNia.App.ViewModels;
using SyviNia.Core.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace SyviNia.App;

public class App : Application
{
    private ServiceProvider? _services;

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // The designer gets no container, database setup or shutdown hooks; everything below runs
        // only under a real desktop lifetime.
        if (!Avalonia.Controls.Design.IsDesignMode && ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var window = CreateMainWindow();
            desktop.MainWindow = window;
            // The container lives until shutdown is requested, then its disposable services are
            // released.
            desktop.ShutdownRequested += (_, _) => _services?.Dispose();

            // The update prompt's "Quit & install" action needs access to the
            // application lifetime (to shut down before running the installer),
            // which neither the banner nor the shell view has — so the window
            // passes it up once, here, rather than reaching for a static.
            if (window.DataContext is MainWindowViewModel vm)
            {
                vm.UpdateBanner.Shutdown += (_, _) => desktop.Shutdown();
            }
        }

        base.OnFrameworkInitializationCompleted();
    }

    // The composition root: everything the app runs on lives in one container built here.
    internal SyviNia.App.Views.MainWindow CreateMainWindow()
    {
        // A repeat call reuses the existing container instead of building a second one.
        _services ??= ServiceRegistration.BuildServiceProvider();

        // Migrations must have applied before any operation runs against the database.
        _services.GetRequiredService<IDatabaseInitializer>().InitializeAsync().GetAwaiter().GetResult();

        var viewModel = _services.GetRequiredService<MainWindowViewModel>();
        // Blocks until the view model has loaded, so the window's first bindings already see its
        // initialized state.
        viewModel.InitializeAsync().GetAwaiter().GetResult();
        return new Views.MainWindow { DataContext = viewModel };
    }
}
