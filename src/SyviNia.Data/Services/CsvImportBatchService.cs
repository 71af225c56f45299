/*
 * Persists CSV import batch records, with one factory-created context per call. The list read
 * loads batches on their own, newest first, while the single-batch read also pulls in that batch's
 * transactions; both reads are no-tracking. Adding saves the given graph and returns the same
 * instance. Deleting loads the batch and removes it, and an unknown id is ignored.
 */
using SyviNia.Core.Models;
using SyviNia.Core.Services;
using Microsoft.EntityFrameworkCore;

namespace SyviNia.Data.Services;

/// <summary>EF Core-backed <see cref="ICsvImportBatchService"/>.</summary>
public sealed class CsvImportBatchService : ICsvImportBatchService
{
    private readonly IDbContextFactory<SyviNiaDbContext> _contextFactory;

    public CsvImportBatchService(IDbContextFactory<SyviNiaDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    public async Task<IReadOnlyList<CsvImportBatch>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        return await context.CsvImportBatches.AsNoTracking()
            .OrderByDescending(b => b.ImportedAt)
            .ToListAsync(cancellationToken);
    }

    public async Task<CsvImportBatch?> GetAsync(int id, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        return await context.CsvImportBatches.AsNoTracking()
            .Include(b => b.Transactions)
            .FirstOrDefaultAsync(b => b.Id == id, cancellationToken);
    }

    public async Task<CsvImportBatch> AddAsync(CsvImportBatch batch, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // Add also marks untracked entities reachable from the batch, so transactions attached to
        // it are inserted by the same SaveChangesAsync.
        context.CsvImportBatches.Add(batch);
        await context.SaveChangesAsync(cancellationToken);

        return batch;
    }

    public async Task DeleteAsync(int id, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        var batch = await context.CsvImportBatches.FirstOrDefaultAsync(b => b.Id == id, cancellationToken);
        // An unknown id returns without error.
        if (batch is null) return;

        context.CsvImportBatches.Remove(batch);
        await context.SaveChangesAsync(cancellationToken);
    }
}
