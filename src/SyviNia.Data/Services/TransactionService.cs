/*
 * Stores and queries Transaction records through EF Core. Reads share OrderedQuery, which loads
 * each transaction with its Category, untracked, newest date first with ties broken by higher Id.
 * Writes pass every transaction through Validate before touching the database, so a rejected
 * amount never opens a context or saves anything.
 */
using SyviNia.Core.Models;
using SyviNia.Core.Services;
using Microsoft.EntityFrameworkCore;

namespace SyviNia.Data.Services;

/// <summary>
/// EF Core implementation of <see cref="ITransactionService"/>. Each call opens
/// its own short-lived context from the factory and disposes it before
/// returning.
/// </summary>
public sealed class TransactionService : ITransactionService
{
    private readonly IDbContextFactory<SyviNiaDbContext> _contextFactory;

    public TransactionService(IDbContextFactory<SyviNiaDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    public async Task<IReadOnlyList<Transaction>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Entities come back untracked with Category loaded, so later edits to them have no effect
        // until passed to UpdateAsync.
        return await OrderedQuery(context).ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<Transaction>> GetInRangeAsync(DateOnly from, DateOnly to,
        CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Both bounds are inclusive: a range from 1 March to 31 March includes transactions dated
        // on either day; if from is after to, the result is empty.
        return await OrderedQuery(context)
            .Where(t => t.Date >= from && t.Date <= to)
            .ToListAsync(cancellationToken);
    }

    public async Task<Transaction?> GetAsync(int id, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.Transactions
            .AsNoTracking()
            .Include(t => t.Category)
            .FirstOrDefaultAsync(t => t.Id == id, cancellationToken);
    }

    public async Task<Transaction> AddAsync(Transaction transaction, CancellationToken cancellationToken = default)
    {
        Validate(transaction);
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        context.Transactions.Add(transaction);
        await context.SaveChangesAsync(cancellationToken);
        // The same instance is returned; SaveChangesAsync writes any store-generated values back
        // into it.
        return transaction;
    }

    public async Task<Transaction> UpdateAsync(Transaction transaction, CancellationToken cancellationToken = default)
    {
        Validate(transaction);
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // Update attaches the whole reachable graph, so a Category loaded alongside, as GetAsync
        // returns it, is also marked for update.
        context.Transactions.Update(transaction);
        await context.SaveChangesAsync(cancellationToken);
        return transaction;
    }

    public async Task DeleteAsync(int id, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        // A tracked load is needed here because Remove works on a tracked entity; an unknown id
        // returns quietly without error.
        var transaction = await context.Transactions.FirstOrDefaultAsync(t => t.Id == id, cancellationToken);
        if (transaction is null)
            return;
        context.Transactions.Remove(transaction);
        await context.SaveChangesAsync(cancellationToken);
    }

    public async Task<int> AddRangeAsync(IEnumerable<Transaction> transactions,
        CancellationToken cancellationToken = default)
    {
        // The input is enumerated once into a list so validation and insertion see the same items;
        // one invalid transaction throws before anything is saved.
        var batch = transactions.ToList();
        foreach (var transaction in batch)
            Validate(transaction);
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);
        context.Transactions.AddRange(batch);
        await context.SaveChangesAsync(cancellationToken);
        // An empty input still calls SaveChangesAsync, which writes nothing, and returns 0.
        return batch.Count;
    }

    private static IQueryable<Transaction> OrderedQuery(SyviNiaDbContext context)
        => context.Transactions
            .AsNoTracking()
            .Include(t => t.Category)
            .OrderByDescending(t => t.Date)
            .ThenByDescending(t => t.Id);

    private static void Validate(Transaction transaction)
    {
        // Only a negative amount is rejected: -5 throws, while 0 and 12.50 pass. Direction is
        // carried by the transaction's Type instead of the sign.
        if (transaction.Amount < 0)
            throw new ArgumentOutOfRangeException(nameof(transaction), transaction.Amount,
                "Amount must be positive; use Type to record income versus expense.");
    }
}
