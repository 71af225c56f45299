using Microsoft.Extensions.DependencyInjection;
using SyviNia.App.Services;
using SyviNia.App.ViewModels;
using SyviNia.App.ViewModels.Pages;
using SyviNia.Core.Abstractions;
using SyviNia.Data;
using SyviNia.Data.Infrastructure;
using SyviNia.Updates;

namespace SyviNia.App.Composition;

/// <summary>The one container the program runs on.</summary>
public static class ServiceRegistration
{
    /// <summary>The app log on its own, for before the container exists.</summary>
    public static IAppLog CreateLog() => new RollingFileLog(new AppPaths());

    public static ServiceProvider BuildServiceProvider()
    {
        var services = new ServiceCollection().AddSyviNiaData();
        services.AddSingleton<IUpdateService, UpdateService>();
        services.AddSingleton<CurrencyFormatter>();
        services.AddSingleton<MainWindowViewModel>();
        services.AddSingleton<OnboardingViewModel>();
        services.AddSingleton<UpdateBannerViewModel>();

        AddPage<DashboardViewModel>(services);
        AddPage<InvoicesViewModel>(services);
        AddPage<TransactionsViewModel>(services);
        AddPage<ReportsViewModel>(services);
        AddPage<TaxesViewModel>(services);
        AddPage<ClientsViewModel>(services);
        AddPage<CategoriesViewModel>(services);
        AddPage<SettingsViewModel>(services);

        return services.BuildServiceProvider();
    }

    /// <summary>Each page is handed the app log, so a guarded failure is written down as well as shown.</summary>
    private static void AddPage<TPage>(IServiceCollection services) where TPage : PageViewModelBase =>
        services.AddSingleton(provider =>
        {
            var page = ActivatorUtilities.CreateInstance<TPage>(provider);
            page.Log = provider.GetRequiredService<IAppLog>();
            return page;
        });
}
