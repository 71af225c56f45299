/*
 * Registers the data layer's services in a dependency-injection container, each with a singleton
 * lifetime. Paths, clock, log and config come first, and the config is loaded with the log taken
 * from the provider. The DbContext factory resolves the paths service and creates its directories
 * before pointing SQLite at the database file. The domain, import, export, settings, email and tax
 * services after it are plain interface-to-class registrations.
 */
using SyviNia.Core.Abstractions;
using SyviNia.Core.Services;
using SyviNia.Data.Export;
using SyviNia.Data.Import;
using SyviNia.Data.Infrastructure;
using SyviNia.Data.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace SyviNia.Data;

public static class DataServiceCollectionExtensions
{
    public static IServiceCollection AddSyviNiaData(this IServiceCollection services)
    {
        services.AddSingleton<IAppPaths, AppPaths>();
        services.AddSingleton<IClock, SystemClock>();
        services.AddSingleton<IAppLog, RollingFileLog>();
        // The config is loaded on first resolve, and it receives the same singleton log instance
        // that every other consumer gets.
        services.AddSingleton<IAppConfig>(provider => AppConfig.Load(log: provider.GetRequiredService<IAppLog>()));
        // The protector class is chosen when the service is first resolved: DpapiSecretProtector
        // on Windows, UnprotectedSecretProtector on any other OS.
        services.AddSingleton<ISecretProtector>(_ => OperatingSystem.IsWindows()
            ? new DpapiSecretProtector()
            : new UnprotectedSecretProtector());

        services.AddDbContextFactory<SyviNiaDbContext>((provider, options) =>
        {
            var paths = provider.GetRequiredService<IAppPaths>();
            // The directories are created before the connection string is built, so they exist
            // before SQLite tries to open the file.
            paths.EnsureCreated();
            options.UseSqlite($"Data Source={paths.DatabaseFilePath}");
        }, ServiceLifetime.Singleton);

        services.AddSingleton<IDatabaseInitializer, DatabaseInitializer>();
        services.AddSingleton<ICompanyService, CompanyService>();
        services.AddSingleton<ICategoryService, CategoryService>();
        services.AddSingleton<IClientService, ClientService>();
        services.AddSingleton<ITransactionService, TransactionService>();
        services.AddSingleton<IInvoiceService, InvoiceService>();
        services.AddSingleton<ICsvImportBatchService, CsvImportBatchService>();
        services.AddSingleton<ICsvBankStatementReader, CsvBankStatementReader>();
        services.AddSingleton<IPdfExporter, PdfExporter>();
        services.AddSingleton<ITransactionExporter, CsvExporter>();
        services.AddSingleton<IAppSettingsService, AppSettingsService>();
        services.AddSingleton<IEmailSender, SmtpEmailSender>();
        services.AddSingleton<IEstimatedTaxService, EstimatedTaxService>();

        return services;
    }
}
