using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using SyviNia.App;
using SyviNia.App.Composition;
using SyviNia.App.ViewModels;
using SyviNia.App.Views;
using SyviNia.Core.Models;
using SyviNia.Core.Services;

namespace SyviNia.Tests.App;

public sealed class ViewTests
{
    [AvaloniaFact]
    public async Task Every_registered_page_and_the_shell_build_their_views_without_binding_errors()
    {
        await using var books = await Books.OpenAsync(ServiceRegistration.BuildServiceProvider);
        await books.Get<ICompanyService>().SaveAsync(new Company { LegalName = "Birch Studio LLC", DisplayName = "Birch Studio" });
        var main = books.Get<MainWindowViewModel>();
        await main.InitializeAsync();
        // Errors raised during start-up are cleared so that only view building is judged.
        HeadlessApp.BindingErrors.Clear();

        var window = new MainWindow { DataContext = main };
        window.Show();
        foreach (var type in ViewLocator.RegisteredViewModels)
        {
            var page = (PageViewModelBase)books.Services.GetService(type)!;
            var view = new ViewLocator().Build(page);
            // Each page must get a real view, not a bare TextBlock.
            Assert.IsNotType<TextBlock>(view);
            main.SelectedNavItem = main.NavItems.Single(item => item.Page == page);
            // The short delay lets page loads and bindings settle before layout.
            await Task.Delay(50);
            window.UpdateLayout();
        }

        // The forms built in code bind only once they open.
        var invoices = books.Get<SyviNia.App.ViewModels.Pages.InvoicesViewModel>();
        // Opens the invoice editor and the payment form so their bindings are also built and
        // checked.
        main.NavigateTo("Invoices");
        await invoices.NewInvoiceCommand.ExecuteAsync(null);
        window.UpdateLayout();
        var client = await books.Get<IClientService>().AddAsync(new Client { Name = "Acme" });
        var invoice = new Invoice { Number = "1001", ClientId = client.Id, IssueDate = new DateOnly(2026, 1, 1), DueDate = new DateOnly(2026, 1, 31) };
        invoice.LineItems.Add(new InvoiceLineItem { Description = "Design", UnitPrice = 100m });
        await books.Get<IInvoiceService>().AddAsync(invoice);
        await invoices.LoadAsync();
        await invoices.RecordPaymentCommand.ExecuteAsync(invoices.Rows[0]);
        window.UpdateLayout();
        var transactions = books.Get<SyviNia.App.ViewModels.Pages.TransactionsViewModel>();
        main.NavigateTo("Transactions");
        await transactions.NewTransactionCommand.ExecuteAsync(null);
        window.UpdateLayout();
        await Task.Delay(50);

        window.Close();
        // Checked after Close, so errors raised during teardown count too.
        Assert.Empty(HeadlessApp.BindingErrors);
    }

    [AvaloniaFact]
    public async Task The_transactions_page_reloads_keeping_its_category_choice_and_logging_no_binding_errors()
    {
        await using var books = await Books.OpenAsync(ServiceRegistration.BuildServiceProvider);
        await books.Get<ITransactionService>().AddAsync(new Transaction { Description = "Hosting", Amount = 20m, Type = EntryType.Expense });
        var page = books.Get<SyviNia.App.ViewModels.Pages.TransactionsViewModel>();
        var window = new Window { Content = new SyviNia.App.Views.Pages.TransactionsView { DataContext = page } };
        window.Show();
        await page.LoadAsync();
        window.UpdateLayout();
        // Only the second load is judged, because it rebuilds the lists the view is already bound
        // to.
        HeadlessApp.BindingErrors.Clear();
        await page.LoadAsync();
        window.UpdateLayout();

        var picker = Avalonia.VisualTree.VisualExtensions.GetVisualDescendants(window).OfType<ComboBox>().Single(combo => combo.ItemsSource == page.CategoryOptions);
        // The category picker keeps Any across the reload.
        Assert.Equal(SyviNia.App.ViewModels.Pages.CategoryOption.Any, picker.SelectedItem);
        Assert.Empty(HeadlessApp.BindingErrors);
        window.Close();
    }

    [Fact]
    public void The_self_test_checks_the_database_and_exits_zero()
    {
        var folder = Directory.CreateTempSubdirectory("syvinia-selftest-").FullName;
        var start = new ProcessStartInfo("dotnet", [typeof(SyviNia.App.App).Assembly.Location, "--selftest"]) { RedirectStandardOutput = true };
        // The self-test's data goes to a throwaway folder on platforms that read XDG_DATA_HOME.
        start.Environment["XDG_DATA_HOME"] = folder;
        using var process = Process.Start(start)!;
        // Standard output is read to the end before WaitForExit, so a full pipe cannot stall the
        // child process.
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Directory.Delete(folder, recursive: true);

        Assert.Equal(0, process.ExitCode);
        Assert.Contains("self-test passed", output);
    }
}
