using SyviNia.Core.Abstractions;
using SyviNia.Core.Models;
using SyviNia.Core.Services;

namespace SyviNia.Tests.Data;

public sealed class ServiceTests
{
    private static readonly DateOnly Day = new(2026, 3, 1);

    private static async Task<Invoice> AddInvoiceAsync(Books books, string number = "1001")
    {
        var client = await books.Get<IClientService>().AddAsync(new Client { Name = "Acme", State = "WI" });
        var invoice = new Invoice { Number = number, ClientId = client.Id, IssueDate = Day, DueDate = Day.AddDays(30), Tax = 5m, TaxRatePercent = 5m };
        invoice.LineItems.Add(new InvoiceLineItem { Description = "Design", Quantity = 2, UnitPrice = 50m });
        return await books.Get<IInvoiceService>().AddAsync(invoice);
    }

    [Fact]
    public async Task Invoices_total_number_book_payments_and_duplicate()
    {
        await using var books = await Books.OpenAsync();
        var invoices = books.Get<IInvoiceService>();
        Assert.Equal("1001", await invoices.GetNextNumberAsync());

        var invoice = await AddInvoiceAsync(books);
        Assert.Equal((100m, 105m), (invoice.LineItems.Single().Amount + 0m, invoice.Total));
        Assert.Equal("1002", await invoices.GetNextNumberAsync());

        var partPaid = await invoices.RecordPaymentAsync(invoice.Id, 40m, Day);
        Assert.Equal(InvoiceStatus.Sent, partPaid.Status);
        await invoices.MarkAsPaidAsync(invoice.Id, Day);
        await invoices.MarkAsPaidAsync(invoice.Id, Day);

        var payments = (await books.Get<ITransactionService>().GetAllAsync()).Where(t => t.InvoiceId == invoice.Id).ToList();
        Assert.Equal(105m, payments.Sum(t => t.Amount));
        Assert.All(payments, t => Assert.Equal("Sales", t.Category?.Name));

        var copy = await invoices.DuplicateAsync(invoice.Id, Day.AddMonths(1));
        Assert.Equal(("1002", InvoiceStatus.Draft, Day.AddMonths(1).AddDays(30), 105m), (copy.Number, copy.Status, copy.DueDate, copy.Total));
    }

    [Fact]
    public async Task A_payment_above_what_is_owed_is_capped_and_settles_the_invoice()
    {
        await using var books = await Books.OpenAsync();
        var invoice = await AddInvoiceAsync(books);

        var paid = await books.Get<IInvoiceService>().RecordPaymentAsync(invoice.Id, 500m, Day);

        Assert.Equal((InvoiceStatus.Paid, 105m), (paid.Status, paid.AmountPaid));
    }

    [Fact]
    public async Task An_update_keeps_the_tax_rate_state_and_repeat_the_editor_changed()
    {
        await using var books = await Books.OpenAsync();
        var invoices = books.Get<IInvoiceService>();
        var invoice = (await invoices.GetAsync((await AddInvoiceAsync(books)).Id))!;
        invoice.TaxRatePercent = 7.25m;
        invoice.TaxState = "CA";
        invoice.Recurrence = InvoiceRecurrence.Monthly;

        await invoices.UpdateAsync(invoice);

        var stored = (await invoices.GetAsync(invoice.Id))!;
        Assert.Equal((7.25m, "CA", InvoiceRecurrence.Monthly), (stored.TaxRatePercent, stored.TaxState, stored.Recurrence));
    }

    [Fact]
    public async Task Deletes_that_would_lose_books_are_refused()
    {
        await using var books = await Books.OpenAsync();
        var invoice = await AddInvoiceAsync(books);
        await Assert.ThrowsAsync<InvalidOperationException>(() => books.Get<IClientService>().DeleteAsync(invoice.ClientId));

        var categories = books.Get<ICategoryService>();
        var sales = (await categories.GetAllAsync()).Single(c => c.Name == "Sales");
        await Assert.ThrowsAsync<InvalidOperationException>(() => categories.DeleteAsync(sales.Id));

        // A custom category goes; its transactions stay, with no category.
        var custom = await categories.AddAsync(new Category { Name = "Gifts", Type = EntryType.Expense });
        var transactions = books.Get<ITransactionService>();
        var gift = await transactions.AddAsync(new Transaction { Description = "Flowers", Amount = 20m, Type = EntryType.Expense, Date = Day, CategoryId = custom.Id });
        await categories.DeleteAsync(custom.Id);
        Assert.Null((await transactions.GetAsync(gift.Id))!.CategoryId);

        // Deleting the invoice keeps the payment booked against it.
        await books.Get<IInvoiceService>().MarkAsPaidAsync(invoice.Id, Day);
        await books.Get<IInvoiceService>().DeleteAsync(invoice.Id);
        Assert.Contains(await transactions.GetAllAsync(), t => t.Amount == 105m);
    }

    [Fact]
    public async Task Estimated_tax_and_settings_are_stored()
    {
        await using var books = await Books.OpenAsync();
        var taxes = books.Get<IEstimatedTaxService>();
        await taxes.RecordPaymentAsync(2026, 2, 100m, Day);
        await taxes.RecordPaymentAsync(2026, 2, 150m, Day);
        Assert.Equal([0m, 150m, 0m, 0m], (await taxes.GetYearAsync(2026)).Select(p => p.AmountPaid));
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => taxes.RecordPaymentAsync(2026, 1, -1m, Day));
        await taxes.ClearPaymentAsync(2026, 2);
        Assert.DoesNotContain(await taxes.GetYearAsync(2026), p => p.IsPaid);

        var settings = books.Get<IAppSettingsService>();
        await settings.SetAsync("smtp.host", "mail.example");
        Assert.Equal("mail.example", await settings.GetAsync("smtp.host"));
        await Assert.ThrowsAsync<PlatformNotSupportedException>(() => settings.SetSecretAsync("smtp.password", "hunter2"));
        Assert.Null(await settings.GetAsync("smtp.password"));
    }
}
