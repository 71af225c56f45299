/*
 * Stores invoices and their line items through an EF Core context factory. Each call opens its own
 * context and disposes it before returning. Reads load the client, line items and payments without
 * tracking. Adds and updates first run RecalculateTotals, so line amounts and totals come from
 * each line's CalculateAmount rather than from the caller's figures. Updates copy fields onto the
 * tracked row, reconcile line items by id and leave payments as stored. Paying adds an income
 * Transaction filed under the "Sales" income category when one exists, and moves the status
 * forward. DuplicateAsync chains GetAsync, GetNextNumberAsync and AddAsync, each with a separate
 * context.
 */
using System.Globalization;
using SyviNia.Core.Models;
using SyviNia.Core.Services;
using Microsoft.EntityFrameworkCore;

namespace SyviNia.Data.Services;

/// <summary>
/// Reads and writes invoices through the EF Core context. Each call opens its own short-lived context
/// and disposes it before returning.
/// </summary>
public sealed class InvoiceService : IInvoiceService
{
    /// <summary>
    /// Every public method creates its context from this factory, so tracked entities are never
    /// shared between calls.
    /// </summary>
    private readonly IDbContextFactory<SyviNiaDbContext> _contextFactory;

    // The number the very first invoice gets when there's nothing to count from.
    private const int FirstInvoiceNumber = 1001;

    // The category that money coming in through an invoice gets filed under.
    private const string PaymentCategoryName = "Sales";

    public InvoiceService(IDbContextFactory<SyviNiaDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<Invoice>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        // Sorts newest issue date first, with ties going to the higher Id so the order is stable.
        // No-tracking is enough because the context is disposed before the caller sees the
        // results.
        await using SyviNiaDbContext context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.Invoices
            .AsNoTracking()
            .Include(i => i.Client)
            .Include(i => i.LineItems)
            .Include(i => i.Payments)
            .OrderByDescending(i => i.IssueDate)
            .ThenByDescending(i => i.Id)
            .ToListAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<Invoice?> GetAsync(int id, CancellationToken cancellationToken = default)
    {
        // Returns null when no invoice has this id, and DuplicateAsync turns that null into its
        // not-found exception.
        await using SyviNiaDbContext context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.Invoices
            .AsNoTracking()
            .Include(i => i.Client)
            .Include(i => i.LineItems)
            .Include(i => i.Payments)
            .FirstOrDefaultAsync(i => i.Id == id, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<Invoice> AddAsync(Invoice invoice, CancellationToken cancellationToken = default)
    {
        await using SyviNiaDbContext context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Totals are worked out before Add so the stored Subtotal and Total match the lines. The
        // same instance is tracked, saved and returned, so any key the store generates is set on
        // it.
        RecalculateTotals(invoice);
        context.Invoices.Add(invoice);
        await context.SaveChangesAsync(cancellationToken);
        return invoice;
    }

    /// <inheritdoc />
    public async Task<Invoice> UpdateAsync(Invoice invoice, CancellationToken cancellationToken = default)
    {
        await using SyviNiaDbContext context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Recalculated on the incoming object, because its Subtotal, Tax and Total are then copied
        // onto the stored row.
        RecalculateTotals(invoice);

        // Loaded with tracking and with LineItems included, because SyncLineItems compares against
        // the stored lines and this context saves the changes.
        Invoice? existing = await context.Invoices
            .Include(i => i.LineItems)
            .FirstOrDefaultAsync(i => i.Id == invoice.Id, cancellationToken);

        if (existing is null)
        {
            // A missing id is an error here, not an insert.
            throw new InvalidOperationException($"Invoice {invoice.Id} does not exist.");
        }

        // Payments are not copied. An update leaves them as stored.
        existing.Number = invoice.Number;
        existing.ClientId = invoice.ClientId;
        existing.IssueDate = invoice.IssueDate;
        existing.DueDate = invoice.DueDate;
        existing.Status = invoice.Status;
        existing.Subtotal = invoice.Subtotal;
        existing.Tax = invoice.Tax;
        existing.Total = invoice.Total;
        existing.Notes = invoice.Notes;
        existing.TaxRatePercent = invoice.TaxRatePercent;
        existing.TaxState = invoice.TaxState;
        existing.Recurrence = invoice.Recurrence;

        // Runs after the field copy so that one SaveChanges writes both the fields and the line
        // changes.
        SyncLineItems(context, existing, invoice.LineItems);
        await context.SaveChangesAsync(cancellationToken);
        return existing;
    }

    /// <summary>
    /// Incoming lines with Id 0 are new. Non-zero Ids that match a stored line update it in place.
    /// Stored lines whose Id is absent from the incoming set are deleted. Example: stored 5 and 6,
    /// incoming 6 and 0 gives 5 deleted, 6 updated and one line added. An incoming non-zero Id that
    /// is not on this invoice is added as a new line without its Id.
    /// </summary>
    private static void SyncLineItems(SyviNiaDbContext context, Invoice existing, IEnumerable<InvoiceLineItem> incoming)
    {
        // Materialised once because the incoming lines are read twice, once for the kept ids and
        // once in the loop.
        List<InvoiceLineItem> incomingList = incoming.ToList();
        HashSet<int> keptIds = incomingList.Where(item => item.Id != 0).Select(item => item.Id).ToHashSet();

        // Rows that aren't in the new set any more get removed.
        foreach (InvoiceLineItem removed in existing.LineItems.Where(item => !keptIds.Contains(item.Id)).ToList())
        {
            // The loop walks a ToList snapshot, so marking rows deleted does not disturb the
            // enumeration.
            context.InvoiceLineItems.Remove(removed);
        }

        foreach (InvoiceLineItem item in incomingList)
        {
            // The Id check sends every incoming zero-Id line to the add branch, even if some
            // stored line also had Id 0.
            InvoiceLineItem? current = existing.LineItems.FirstOrDefault(line => line.Id == item.Id && item.Id != 0);
            if (current is null)
            {
                // Only the content fields are copied, so the store assigns the new row its own
                // key.
                existing.LineItems.Add(new InvoiceLineItem
                {
                    Description = item.Description,
                    Quantity = item.Quantity,
                    UnitPrice = item.UnitPrice,
                    Amount = item.Amount,
                });
            }
            else
            {
                current.Description = item.Description;
                current.Quantity = item.Quantity;
                current.UnitPrice = item.UnitPrice;
                current.Amount = item.Amount;
            }
        }
    }

    /// <inheritdoc />
    public async Task DeleteAsync(int id, CancellationToken cancellationToken = default)
    {
        await using SyviNiaDbContext context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // A missing id is ignored: nothing is thrown and nothing is saved.
        Invoice? invoice = await context.Invoices.FirstOrDefaultAsync(i => i.Id == id, cancellationToken);
        if (invoice is not null)
        {
            context.Invoices.Remove(invoice);
            await context.SaveChangesAsync(cancellationToken);
        }
    }

    /// <inheritdoc />
    public async Task<string> GetNextNumberAsync(CancellationToken cancellationToken = default)
    {
        await using SyviNiaDbContext context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // Pull the raw numbers and look at them in memory.
        List<string> numbers = await context.Invoices.AsNoTracking().Select(i => i.Number).ToListAsync(cancellationToken);

        // Numbers that are not plain integers are skipped. With none left, DefaultIfEmpty yields
        // 1000. Example: "1005", "abc" and "0998" parse to 1005 and 998, so the result is "1006".
        int highest = numbers
            .Select(number => (int?)(int.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed) ? parsed : null))
            .Where(value => value is not null)
            .Select(value => value!.Value)
            .DefaultIfEmpty(FirstInvoiceNumber - 1)
            .Max();

        // Math.Max keeps the result at or above 1001. If the only number is "12", the result is
        // 1001, not 13.
        return Math.Max(highest + 1, FirstInvoiceNumber).ToString(CultureInfo.InvariantCulture);
    }

    /// <inheritdoc />
    public async Task<Invoice> MarkAsSentAsync(int id, CancellationToken cancellationToken = default)
    {
        await using SyviNiaDbContext context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Client is included so the returned invoice carries it whether or not the status changes.
        Invoice? invoice = await context.Invoices.Include(i => i.Client).FirstOrDefaultAsync(i => i.Id == id, cancellationToken);
        if (invoice is null)
        {
            throw new InvalidOperationException($"Invoice {id} does not exist.");
        }

        // Sent is for a draft that's heading out the door — anything further along keeps its status.
        if (invoice.Status is not InvoiceStatus.Draft)
        {
            // Nothing is saved on this path.
            return invoice;
        }

        invoice.Status = InvoiceStatus.Sent;
        await context.SaveChangesAsync(cancellationToken);
        return invoice;
    }

    /// <inheritdoc />
    public async Task<Invoice> MarkAsPaidAsync(int id, DateOnly paidOn, CancellationToken cancellationToken = default)
    {
        await using SyviNiaDbContext context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Payments are loaded before Outstanding is read below.
        Invoice? invoice = await context.Invoices.Include(i => i.Client).Include(i => i.Payments).FirstOrDefaultAsync(i => i.Id == id, cancellationToken);
        if (invoice is null)
        {
            throw new InvalidOperationException($"Invoice {id} does not exist.");
        }

        if (invoice.Status is InvoiceStatus.Paid)
        {
            // An invoice that is already paid returns without a new transaction, so a repeated
            // call books no income twice.
            return invoice;
        }

        // Read before the status changes, since a paid invoice owes nothing.
        decimal owed = invoice.Outstanding;
        invoice.Status = InvoiceStatus.Paid;

        // The money has to show up on the books somewhere, and invoice payments are income.
        int? salesCategoryId = await context.Categories
            .Where(c => c.Name == PaymentCategoryName && c.Type == EntryType.Income)
            .Select(c => (int?)c.Id)
            .FirstOrDefaultAsync(cancellationToken);

        // Books only what is still owed, so earlier part payments are not counted twice.
        context.Transactions.Add(new Transaction
        {
            Date = paidOn,
            Description = "Invoice #" + invoice.Number + FormatClientSuffix(invoice.Client),
            Amount = owed,
            Type = EntryType.Income,
            Source = TransactionSource.Invoice,
            CategoryId = salesCategoryId,
            InvoiceId = invoice.Id,
        });

        // One save writes the status change and the transaction together.
        await context.SaveChangesAsync(cancellationToken);
        return invoice;
    }

    /// <inheritdoc />
    public async Task<Invoice> RecordPaymentAsync(int id, decimal amount, DateOnly paidOn, CancellationToken cancellationToken = default)
    {
        // Zero or negative amounts are rejected before any context is opened.
        if (amount <= 0m)
        {
            throw new ArgumentOutOfRangeException(nameof(amount), "A payment has to be for something.");
        }

        await using SyviNiaDbContext context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        Invoice? invoice = await context.Invoices
            .Include(i => i.Client)
            .Include(i => i.Payments)
            .FirstOrDefaultAsync(i => i.Id == id, cancellationToken);

        if (invoice is null)
        {
            throw new InvalidOperationException($"Invoice {id} does not exist.");
        }

        // Nothing is saved and no transaction is added on this path.
        if (invoice.Outstanding <= 0m)
        {
            // Already settled — accepting one now would double-count it against the books.
            return invoice;
        }

        decimal paidBefore = invoice.AmountPaid;
        // Capped at what is owed. With 40 outstanding, a payment of 100 books 40.
        decimal received = Math.Min(amount, invoice.Outstanding);

        // When no income category named "Sales" exists, CategoryId stays null and the transaction
        // is still added.
        int? salesCategoryId = await context.Categories
            .Where(c => c.Name == PaymentCategoryName && c.Type == EntryType.Income)
            .Select(c => (int?)c.Id)
            .FirstOrDefaultAsync(cancellationToken);

        context.Transactions.Add(new Transaction
        {
            Date = paidOn,
            Description = "Invoice #" + invoice.Number + FormatClientSuffix(invoice.Client),
            Amount = received,
            Type = EntryType.Income,
            Source = TransactionSource.Invoice,
            CategoryId = salesCategoryId,
            InvoiceId = invoice.Id,
        });

        // A draft that receives money is treated as sent.
        if (invoice.Status is InvoiceStatus.Draft)
        {
            invoice.Status = InvoiceStatus.Sent;
        }

        // Example: Total 100 and AmountPaid 60 with 40 received gives 100 ≥ 100, so the invoice
        // becomes Paid. A smaller payment leaves the status as Sent or unchanged.
        if (paidBefore + received >= invoice.Total)
        {
            invoice.Status = InvoiceStatus.Paid;
        }

        await context.SaveChangesAsync(cancellationToken);
        return invoice;
    }

    /// <inheritdoc />
    public async Task<Invoice> DuplicateAsync(int id, DateOnly issueDate, CancellationToken cancellationToken = default)
    {
        // GetAsync uses no tracking, so the source is a detached snapshot and is never modified.
        Invoice source = await GetAsync(id, cancellationToken)
            ?? throw new InvalidOperationException($"Invoice {id} does not exist.");

        // The payment terms are kept in days. A source due 30 days after issue gives a copy due 30
        // days after the new issue date.
        int terms = source.DueDate.DayNumber - source.IssueDate.DayNumber;

        // The copy starts as a Draft with a fresh number and no payments.
        Invoice copy = new Invoice
        {
            Number = await GetNextNumberAsync(cancellationToken),
            ClientId = source.ClientId,
            IssueDate = issueDate,
            DueDate = issueDate.AddDays(terms),
            Status = InvoiceStatus.Draft,
            Notes = source.Notes,
            TaxRatePercent = source.TaxRatePercent,
            TaxState = source.TaxState,
            Recurrence = source.Recurrence,
        };

        // Lines are copied without their Id so they are inserted as new rows.
        foreach (InvoiceLineItem item in source.LineItems)
        {
            // Amount is set here so the subtotal below, which the tax is worked from, counts it.
            copy.LineItems.Add(new InvoiceLineItem
            {
                Description = item.Description,
                Quantity = item.Quantity,
                UnitPrice = item.UnitPrice,
                Amount = item.CalculateAmount(),
            });
        }

        copy.Recalculate();
        // Tax is set between the two Recalculate calls. Example: subtotal 199.99 at 7.5% gives
        // 14.99925, which rounds to 15.00.
        copy.Tax = decimal.Round(copy.Subtotal * copy.TaxRatePercent / 100m, 2, MidpointRounding.AwayFromZero);
        copy.Recalculate();

        // AddAsync opens its own context and runs RecalculateTotals once more before saving.
        return await AddAsync(copy, cancellationToken);
    }

    /// <summary>Builds the " — Client Name" bit appended to invoice payments on the ledger.</summary>
    private static string FormatClientSuffix(Client? client) => client is null ? string.Empty : " — " + client.Name;

    /// <summary>
    /// Recalculates each line amount and the totals.
    /// </summary>
    private static void RecalculateTotals(Invoice invoice)
    {
        // Overwrites any Amount the caller set, so stored amounts always come from
        // CalculateAmount.
        foreach (InvoiceLineItem item in invoice.LineItems)
        {
            item.Amount = item.CalculateAmount();
        }

        invoice.Recalculate();
    }
}
