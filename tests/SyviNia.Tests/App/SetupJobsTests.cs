/*
 * Drives first-run setup, company settings, clients and categories through view models resolved
 * from the service provider, each test on freshly opened books. The tests check validation
 * warnings as fields change, what the services hold after a save, and that deletes either refuse
 * or keep related data. The onboarding test also builds a second provider to show that a later
 * start sees the saved company.
 */
using SyviNia.App.Composition;
using SyviNia.App.ViewModels;
using SyviNia.App.ViewModels.Pages;
using SyviNia.Core.Models;
using SyviNia.Core.Services;

namespace SyviNia.Tests.App;

/// <summary>First-run setup, Settings, Clients and Categories, through the view models the container builds.</summary>
public sealed class SetupJobsTests
{
    [Fact]
    public async Task Onboarding_checks_its_fields_saves_the_company_and_the_next_start_skips_it()
    {
        await using var books = await Books.OpenAsync(ServiceRegistration.BuildServiceProvider);
        var main = books.Get<MainWindowViewModel>();
        // Fresh books have no company yet, so initialisation lands on onboarding.
        await main.InitializeAsync();
        Assert.True(main.IsOnboarding);

        var onboarding = main.Onboarding;
        // Saving with every field empty is refused, and onboarding stays open.
        await onboarding.SaveCommand.ExecuteAsync(null);
        Assert.True(main.IsOnboarding);

        var raised = new List<string?>();
        // Recording property names shows that the warning's change is announced, so a bound view
        // would refresh it.
        onboarding.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        // A four-digit postal code and a tax ID with too few digits each raise a warning.
        onboarding.PostalCode = "5370";
        onboarding.TaxId = "12-34";
        Assert.Contains(nameof(onboarding.TaxIdWarning), raised);
        Assert.NotNull(onboarding.PostalCodeWarning);
        Assert.NotNull(onboarding.TaxIdWarning);
        onboarding.PostalCode = "53703";
        onboarding.TaxId = "123456789";
        Assert.Null(onboarding.PostalCodeWarning);
        Assert.Null(onboarding.TaxIdWarning);

        onboarding.LegalName = "Birch Studio LLC";
        // With the legal name set and the warnings cleared, the save succeeds and leaves
        // onboarding.
        await onboarding.SaveCommand.ExecuteAsync(null);
        Assert.False(main.IsOnboarding);
        Assert.Equal("SyviNia — Birch Studio LLC", main.WindowTitle);
        // The nine digits, typed without a dash, are stored in the 12-3456789 form.
        Assert.Equal("12-3456789", (await books.Get<ICompanyService>().GetAsync())!.TaxId);

        // A second provider built the same way reads the stored company, so initialising it skips
        // onboarding; using disposes it at the end of the test.
        using var nextStart = ServiceRegistration.BuildServiceProvider();
        var again = (MainWindowViewModel)nextStart.GetService(typeof(MainWindowViewModel))!;
        await again.InitializeAsync();
        Assert.False(again.IsOnboarding);
    }

    [Fact]
    public async Task Settings_keep_the_profile_and_mail_server_and_refuse_a_password_here()
    {
        await using var books = await Books.OpenAsync(ServiceRegistration.BuildServiceProvider);
        // A company is saved first so that Settings has a profile to load and edit.
        await books.Get<ICompanyService>().SaveAsync(new Company { LegalName = "Birch Studio LLC", DisplayName = "Birch Studio LLC" });
        var settings = books.Get<SettingsViewModel>();
        await settings.LoadAsync();

        settings.DisplayName = "Birch";
        settings.State = UsStates.Find("WI");
        settings.TaxIdKind = TaxIdKindOption.For(TaxIdKind.Ssn);
        settings.TaxId = "123456789";
        // Index 6 of Months is the seventh month, which reads back below as Number 7.
        settings.FiscalYearStart = settings.Months[6];
        // The confirmation shows the profile save succeeded before the mail settings are tried.
        await settings.SaveCommand.ExecuteAsync(null);
        Assert.True(settings.ShowSavedConfirmation);

        settings.SmtpHost = "127.0.0.1";
        settings.SmtpPort = "2525";
        settings.SmtpFromAddress = "books@birch.test";
        // A password is entered to check that Settings refuses to store it.
        settings.SmtpPassword = "hunter2";
        // Saving mail settings with a password sets an error, yet the host, port and sender are
        // kept and no password is stored, as the reload below shows.
        await settings.SaveMailSettingsCommand.ExecuteAsync(null);
        Assert.Contains("cannot store secrets securely", settings.ErrorMessage);
        // These books have no update feed configured, so update checks are not offered.
        Assert.False(settings.CanCheckForUpdates);

        // Reloading from storage shows what was really saved, including the SSN in 123-45-6789
        // form.
        await settings.LoadAsync();
        Assert.Equal(("Birch", "WI", TaxIdKind.Ssn, "123-45-6789", 7), (settings.DisplayName, settings.State?.Code, settings.TaxIdKind.Kind, settings.TaxId, settings.FiscalYearStart.Number));
        Assert.Equal(("127.0.0.1", "2525", "books@birch.test", false), (settings.SmtpHost, settings.SmtpPort, settings.SmtpFromAddress, settings.HasStoredSmtpPassword));
    }

    [Fact]
    public async Task A_client_with_invoices_offers_no_delete_and_the_service_refuses_it()
    {
        await using var books = await Books.OpenAsync(ServiceRegistration.BuildServiceProvider);
        var clients = books.Get<ClientsViewModel>();
        clients.NewClientCommand.Execute(null);
        clients.Editor!.Name = "Acme";
        clients.Editor.State = UsStates.Find("CA");
        // A four-digit postal code warns; the five-digit code clears the warning before saving.
        clients.Editor.PostalCode = "9410";
        Assert.NotNull(clients.Editor.PostalCodeWarning);
        clients.Editor.PostalCode = "94103";
        // Execute does not wait for the save, so the test polls until the editor closes and the
        // list holds the client.
        clients.Editor.SaveCommand.Execute(null);
        await Eventually.TrueAsync(() => clients.Editor is null && clients.Rows.Count == 1);

        var acme = (await books.Get<IClientService>().GetAllAsync()).Single();
        Assert.Equal("CA", acme.State);
        // The invoice is added through the service, not the page, so LoadAsync must run before the
        // row reflects it.
        var invoice = new Invoice { Number = "1001", ClientId = acme.Id };
        invoice.LineItems.Add(new InvoiceLineItem { Description = "Design", UnitPrice = 10m });
        await books.Get<IInvoiceService>().AddAsync(invoice);
        await clients.LoadAsync();
        Assert.False(clients.Rows.Single().CanDelete);
        Assert.Equal("1 invoice", clients.Rows.Single().Invoices);

        // The commands run even though the row offers no delete, to show that the service itself
        // refuses and the client survives.
        clients.RequestDeleteCommand.Execute(clients.Rows.Single());
        await clients.ConfirmDeleteCommand.ExecuteAsync(null);
        Assert.Contains("still has invoices", clients.ErrorMessage);
        Assert.Single(await books.Get<IClientService>().GetAllAsync());
    }

    [Fact]
    public async Task A_category_is_saved_on_its_schedule_c_line_and_deleting_it_keeps_its_transactions()
    {
        await using var books = await Books.OpenAsync(ServiceRegistration.BuildServiceProvider);
        var categories = books.Get<CategoriesViewModel>();
        await categories.LoadAsync();
        // Every expense category the books start with is protected from deletion.
        Assert.All(categories.ExpenseRows, row => Assert.False(row.CanDelete));

        categories.NewCategoryCommand.Execute(null);
        categories.Editor!.Name = "Coworking";
        categories.Editor.ScheduleCLine = ScheduleCLineOption.All.Single(option => option.Line == ScheduleCLine.RentOtherBusinessProperty);
        categories.Editor.SaveCommand.Execute(null);
        await Eventually.TrueAsync(() => categories.Editor is null && categories.ExpenseRows.Any(row => row.Name == "Coworking"));

        var coworking = categories.ExpenseRows.Single(row => row.Name == "Coworking");
        Assert.Equal("Line 20b — Rent or lease: other business property", coworking.ScheduleCLabel);
        // One expense goes in the new category so the delete has a transaction to keep.
        var desk = await books.Get<ITransactionService>().AddAsync(new Transaction { Description = "Desk", Amount = 200m, Type = EntryType.Expense, CategoryId = coworking.Id });
        // The page is reloaded after the service call so it knows about the transaction when the
        // delete is requested.
        await categories.LoadAsync();
        categories.RequestDeleteCommand.Execute(categories.ExpenseRows.Single(row => row.Name == "Coworking"));
        Assert.Contains("1 transaction stay", categories.DeleteConfirmationText);
        await categories.ConfirmDeleteCommand.ExecuteAsync(null);

        Assert.DoesNotContain(categories.ExpenseRows, row => row.Name == "Coworking");
        // The transaction survives the delete, with its category cleared to null.
        Assert.Null((await books.Get<ITransactionService>().GetAsync(desk.Id))!.CategoryId);
    }
}
