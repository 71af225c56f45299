/*
 * Drives the Invoices page view model, built from the program's own service registration, through
 * drafting, editing, payment, duplication, deletion, filtering and export. Each test checks what
 * the page shows and what reaches the books as transactions, files or mail. OpenAsync seeds a
 * company and one client, Acme in WI with an e-mail address, and loads the page; CreateAsync adds
 * a two-unit invoice at a given price through the editor. Saving runs without being awaited, so
 * tests wait on page state through Eventually.TrueAsync before reading rows, and each test
 * disposes its Books with await using.
 */
using SyviNia.App.Composition;
using SyviNia.App.ViewModels;
using SyviNia.App.ViewModels.Pages;
using SyviNia.Core.Abstractions;
using SyviNia.Core.Models;
using SyviNia.Core.Services;
using SyviNia.Tests.Data;

namespace SyviNia.Tests.App;

/// <summary>The Invoices page, from draft to paid, as PDF, by e-mail and as CSV.</summary>
public sealed class InvoiceJobsTests
{
    private static async Task<(Books Books, InvoicesViewModel Page)> OpenAsync()
    {
        var books = await Books.OpenAsync(ServiceRegistration.BuildServiceProvider);
        await books.Get<ICompanyService>().SaveAsync(new Company { LegalName = "Birch Studio LLC", DisplayName = "Birch Studio" });
        await books.Get<IClientService>().AddAsync(new Client { Name = "Acme", State = "WI", Email = "ap@acme.test" });
        var page = books.Get<InvoicesViewModel>();
        await page.LoadAsync();
        return (books, page);
    }

    /// <summary>Opens a new invoice for Acme with one line, and saves it.</summary>
    private static async Task<InvoiceRowViewModel> CreateAsync(InvoicesViewModel page, decimal price, string? newClient = null, string client = "Acme")
    {
        await page.NewInvoiceCommand.ExecuteAsync(null);
        var editor = page.Editor!;
        if (newClient is null)
        {
            editor.SelectedClient = editor.Clients.Single(existing => existing.Name == client);
        }
        else
        {
            editor.NewClientName = newClient;
            editor.NewClientEmail = "hello@" + newClient.ToLowerInvariant() + ".test";
        }

        editor.LineItems[0].Description = "Design";
        editor.LineItems[0].QuantityText = "2";
        // Formatted with the program's US culture so a price such as 10.5 is written with a point,
        // whatever the machine's culture, and parses back as the same amount.
        editor.LineItems[0].UnitPriceText = price.ToString(SyviNia.Core.UsFormats.Culture);
        var count = page.Rows.Count;
        editor.SaveCommand.Execute(null);
        // The count is taken before saving because the new row appears only once the unawaited
        // save has finished and the editor has closed.
        await Eventually.TrueAsync(() => page.Editor is null && page.Rows.Count == count + 1);
        // editor still refers to the closed editor, so its Number identifies the row just saved.
        return page.Rows.First(row => row.Model.Number == editor.Number);
    }

    [Fact]
    public async Task The_editor_suggests_fills_in_tax_warns_and_keeps_what_an_edit_changes()
    {
        var (books, page) = await OpenAsync();
        await using var _ = books;
        var today = books.Get<IClock>().Today;

        await page.NewInvoiceCommand.ExecuteAsync(null);
        var editor = page.Editor!;
        // On empty books a new invoice is numbered 1001, issued today and due 30 days later, and
        // it can't be saved before a client is chosen.
        Assert.Equal(("1001", today, today.AddDays(30)), (editor.Number, editor.IssueDate, editor.DueDate));
        Assert.False(editor.CanSave);
        editor.SelectedClient = editor.Clients.Single();
        // Acme is in WI, so choosing it fills in 5 as the tax rate. A rate of 150 and a due date
        // before today each draw a warning, and Cancel drops the draft.
        Assert.Equal("5", editor.TaxRateText);
        editor.TaxRateText = "150";
        Assert.NotNull(editor.TaxRateWarning);
        editor.DueDate = today.AddDays(-1);
        Assert.NotNull(editor.DueDateWarning);
        editor.CancelCommand.Execute(null);

        var row = await CreateAsync(page, 50m, newClient: "Birchwood");
        // 2 × 50 with no rate filled in for the new client gives $100.00.
        Assert.Equal("$100.00", row.Amount);
        Assert.Equal("hello@birchwood.test", (await books.Get<IClientService>().GetAllAsync()).Single(c => c.Name == "Birchwood").Email);

        await page.EditCommand.ExecuteAsync(row);
        page.Editor!.SelectedClient = page.Editor.Clients.Single(client => client.Name == "Acme");
        page.Editor.TaxRateText = "7.5";
        // Index 1 of RecurrenceOption.All is the monthly option, as the check after reopening
        // confirms.
        page.Editor.Recurrence = RecurrenceOption.All[1];
        page.Editor.SaveCommand.Execute(null);
        await Eventually.TrueAsync(() => page.Editor is null);
        // 2 × 50 plus 7.5% tax gives 107.50.
        await Eventually.TrueAsync(() => page.Rows.Single().Model.Total == 107.5m);

        await page.EditCommand.ExecuteAsync(page.Rows.Single());
        Assert.Equal(("Acme", "7.5", InvoiceRecurrence.Monthly, "$107.50"),
            (page.Editor!.SelectedClient?.Name, page.Editor.TaxRateText, page.Editor.Recurrence.Value, page.Editor.TotalDisplay));

        // Saved with no tax for a client in a state with sales tax, it opens again with none.
        page.Editor.TaxRateText = "";
        page.Editor.SaveCommand.Execute(null);
        // With the rate cleared the total drops back to 100, and reopening must not fill in WI's 5
        // again.
        await Eventually.TrueAsync(() => page.Editor is null && page.Rows.Single().Model.Total == 100m);
        await page.EditCommand.ExecuteAsync(page.Rows.Single());
        Assert.Equal(("", "$100.00"), (page.Editor!.TaxRateText, page.Editor.TotalDisplay));
    }

    [Fact]
    public async Task Sent_part_paid_and_paid_book_the_money_once()
    {
        var (books, page) = await OpenAsync();
        await using var _ = books;
        var row = await CreateAsync(page, 200m);
        // 2 × 200 = 400, plus Acme's suggested 5%, gives 420.
        Assert.Equal(420m, row.Model.Total);

        await page.MarkSentCommand.ExecuteAsync(row);
        Assert.Equal("Sent", page.Rows.Single().StatusLabel);

        await page.RecordPaymentCommand.ExecuteAsync(page.Rows.Single());
        page.Payment!.AmountText = "100";
        page.Payment.SaveCommand.Execute(null);
        await Eventually.TrueAsync(() => page.Payment is null && page.Rows.Single().IsPartlyPaid);
        Assert.Equal("Part paid", page.Rows.Single().StatusLabel);
        // Paying 100 of 420 leaves 320 and makes the invoice part paid.
        Assert.Equal("$100.00 paid · $320.00 left", page.Rows.Single().BalanceNote);

        await page.MarkPaidCommand.ExecuteAsync(page.Rows.Single());
        Assert.Equal("Paid", page.Rows.Single().StatusLabel);

        var booked = (await books.Get<ITransactionService>().GetAllAsync()).Where(t => t.Source == TransactionSource.Invoice).ToList();
        // The 100 payment and whatever marking it paid books must together come to the 420 total,
        // all as Sales income.
        Assert.Equal(420m, booked.Sum(t => t.Amount));
        Assert.All(booked, t => Assert.Equal(("Sales", EntryType.Income), (t.Category?.Name, t.Type)));
    }

    [Fact]
    public async Task A_payment_above_what_is_owed_warns_and_records_only_the_balance()
    {
        var (books, page) = await OpenAsync();
        await using var _ = books;
        var row = await CreateAsync(page, 10m);

        await page.RecordPaymentCommand.ExecuteAsync(row);
        page.Payment!.AmountText = "500";
        // 500 against a total of 21 (2 × 10 plus 5%) draws a warning, and the save records only
        // the 21 owed, leaving the invoice paid.
        Assert.Contains("is outstanding", page.Payment.AmountWarning);
        page.Payment.SaveCommand.Execute(null);
        await Eventually.TrueAsync(() => page.Payment is null && page.Rows.Single().IsPaid);

        Assert.Equal(21m, (await books.Get<ITransactionService>().GetAllAsync()).Sum(t => t.Amount));
    }

    [Fact]
    public async Task Duplicate_opens_a_draft_copy_and_delete_keeps_the_payments()
    {
        var (books, page) = await OpenAsync();
        await using var _ = books;
        var row = await CreateAsync(page, 10m);
        await page.MarkPaidCommand.ExecuteAsync(row);

        await page.DuplicateCommand.ExecuteAsync(page.Rows.Single());
        // The copy takes the next number and opens in the editor, and it is already listed as a
        // 21.00 draft.
        Assert.Equal("1002", page.Editor!.Number);
        var copy = page.Rows.Single(r => r.Model.Number == "1002");
        Assert.Equal(("Draft", 21m), (copy.StatusLabel, copy.Model.Total));

        // Deleting the paid original removes the invoice but leaves its 21 of booked income in
        // place.
        page.RequestDeleteCommand.Execute(page.Rows.Single(r => r.Model.Number == "1001"));
        Assert.Contains("stays in your books", page.DeleteConfirmationText);
        await page.ConfirmDeleteCommand.ExecuteAsync(null);
        Assert.Single(page.Rows);
        Assert.Equal(21m, (await books.Get<ITransactionService>().GetAllAsync()).Sum(t => t.Amount));
    }

    [Fact]
    public async Task The_list_filters_counts_totals_and_exports_what_it_shows()
    {
        var (books, page) = await OpenAsync();
        await using var _ = books;
        Assert.True(page.IsEmpty);
        await CreateAsync(page, 10m);
        var paid = await CreateAsync(page, 20m);
        await page.MarkPaidCommand.ExecuteAsync(paid);

        page.StatusFilter = InvoiceStatusOption.All.Single(option => option.Label == "Drafts");
        // Invoice 1001 (2 × 10 + 5% = 21) is the only draft, while 1002 (42) is paid. The draft
        // filter therefore shows one of two, and its total and outstanding are both 21.
        Assert.Equal(("1 of 2 invoices", "$21.00", "$21.00"), (page.FilteredCountLabel, page.FilteredTotalDisplay, page.FilteredOutstandingDisplay));
        await page.ExportCsvCommand.ExecuteAsync(null);
        // The export message ends with the file's path after " to ", and the file holds a header
        // line plus the one draft shown.
        var path = page.ExportMessage!.Split(" to ")[1];
        var lines = await File.ReadAllLinesAsync(path);
        Assert.Equal(2, lines.Length);
        Assert.StartsWith("1001,Acme,", lines[1]);
        // For the unpaid draft the last three fields are 21.00, 0.00 and 21.00.
        Assert.EndsWith(",21.00,0.00,21.00", lines[1]);

        page.SearchText = "nobody";
        // A search matching no invoice sets IsFilteredToNothing, and clearing the filters brings
        // both invoices back.
        Assert.True(page.IsFilteredToNothing);
        page.ClearFiltersCommand.Execute(null);
        Assert.Equal("2 invoices", page.FilteredCountLabel);
        page.SearchText = "1002";
        // Once the filters are clear, searching by number finds the paid invoice.
        Assert.Equal("1002", page.Rows.Single().Model.Number);
    }

    [Fact]
    public async Task Export_pdf_writes_the_invoice_to_the_exports_folder()
    {
        var (books, page) = await OpenAsync();
        await using var _ = books;
        var row = await CreateAsync(page, 10m);

        await page.ExportPdfCommand.ExecuteAsync(row);

        // The file is named from the invoice number and placed in the exports folder that the
        // program's paths give.
        var path = Path.Combine(books.Get<IAppPaths>().ExportsDirectory, "invoice-1001.pdf");
        Assert.Equal("Saved to " + path, page.ExportMessage);
        var text = FileTests.PdfText(path);
        Assert.Contains("Acme", text);
        // 21 is the 2 × 10 invoice with Acme's 5% tax.
        Assert.Contains("USD 21.00", text);
    }

    [Fact]
    public async Task Email_sends_the_pdf_to_the_client_through_the_mail_server_and_marks_it_sent()
    {
        var (books, page) = await OpenAsync();
        await using var _ = books;
        var row = await CreateAsync(page, 10m);
        await books.Get<IClientService>().AddAsync(new Client { Name = "Quiet" });
        var noEmail = await CreateAsync(page, 10m, client: "Quiet");

        await page.EmailCommand.ExecuteAsync(row);
        // While no mail server is set, sending fails with this message.
        Assert.Equal("No mail server is configured. Add one in Settings before sending.", page.ErrorMessage);

        // The spool folder and port come from the test environment, where a mail server writes
        // each message it receives to a file. Without the folder the test throws.
        var spool = Environment.GetEnvironmentVariable("SYVINIA_MAIL_SPOOL") ?? throw new InvalidOperationException("The mail stand-in is not running (see .ci/run).");
        var settings = books.Get<IAppSettingsService>();
        await settings.SetAsync("smtp.host", "127.0.0.1");
        await settings.SetAsync("smtp.port", Environment.GetEnvironmentVariable("SYVINIA_SMTP_PORT") ?? "2525");
        await settings.SetAsync("smtp.fromAddress", "books@birch.test");
        // Files already in the spool are noted so that the one new message can be picked out.
        var before = Directory.GetFiles(spool).ToHashSet();

        await page.EmailCommand.ExecuteAsync(page.Rows.Single(r => r.Id == noEmail.Id));
        // Quiet was added without an e-mail address, so its invoice can't be sent.
        Assert.Contains("has no email address", page.ErrorMessage);
        await page.EmailCommand.ExecuteAsync(page.Rows.Single(r => r.Id == row.Id));

        Assert.Null(page.ErrorMessage);
        Assert.Equal("Sent to ap@acme.test.", page.ExportMessage);
        Assert.Equal("Sent", page.Rows.Single(r => r.Id == row.Id).StatusLabel);
        // Exactly one new file must appear, holding the message with its subject and the PDF's
        // file name.
        var message = await File.ReadAllTextAsync(Assert.Single(Directory.GetFiles(spool), file => !before.Contains(file)));
        Assert.Contains("Subject: Invoice #1001 from Birch Studio", message);
        Assert.Contains("invoice-1001.pdf", message);
    }
}
