/*
 * Reads and writes client records through EF Core, with each method opening its own short-lived
 * context from the factory and disposing it before returning. Reads are untracked, so the clients
 * they return are detached from any context. Writes attach the caller's instance and save it.
 * Deletion is refused while any invoice still refers to the client.
 */
using SyviNia.Core.Models;
using SyviNia.Core.Services;
using Microsoft.EntityFrameworkCore;

namespace SyviNia.Data.Services;

/// <summary>EF Core-backed <see cref="IClientService"/>.</summary>
public sealed class ClientService : IClientService
{
    /// <summary>
    /// A factory rather than one shared context, so no tracked entities carry over from one call to
    /// the next.
    /// </summary>
    private readonly IDbContextFactory<SyviNiaDbContext> _contextFactory;

    public ClientService(IDbContextFactory<SyviNiaDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    public async Task<IReadOnlyList<Client>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // Ordered by name for display lists.
        return await context.Clients.AsNoTracking()
            .OrderBy(c => c.Name)
            .ToListAsync(cancellationToken);
    }

    public async Task<Client?> GetAsync(int id, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // Returns null when no client has the id.
        return await context.Clients.AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == id, cancellationToken);
    }

    public async Task<Client> AddAsync(Client client, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // Add tracks the caller's own instance, so any store-generated Id is written back onto it
        // before it is returned.
        context.Clients.Add(client);
        await context.SaveChangesAsync(cancellationToken);

        return client;
    }

    public async Task<Client> UpdateAsync(Client client, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // Update marks every column as modified, so a partially filled client overwrites stored
        // fields.
        context.Clients.Update(client);
        await context.SaveChangesAsync(cancellationToken);

        return client;
    }

    public async Task DeleteAsync(int id, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // Loaded with tracking, because Remove below needs an instance tracked by this same
        // context.
        var client = await context.Clients.FirstOrDefaultAsync(c => c.Id == id, cancellationToken);
        // An unknown id returns quietly, before the invoice check.
        if (client is null) return;

        // Any invoice referencing the client blocks deletion; the check and the delete are
        // separate queries.
        if (await context.Invoices.AnyAsync(i => i.ClientId == id, cancellationToken))
            throw new InvalidOperationException(
                $"'{client.Name}' still has invoices. Delete or reassign them first.");

        // Reached only when no invoice matched; the throw above leaves nothing saved.
        context.Clients.Remove(client);
        await context.SaveChangesAsync(cancellationToken);
    }
}
