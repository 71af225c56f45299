/*
 * Keeps one company profile. Reads take the first row, and onboarding is needed while no row
 * exists. A save inserts when the table is empty and otherwise copies the profile fields onto the
 * stored row. Each call uses its own context from the factory.
 */
using SyviNia.Core.Models;
using SyviNia.Core.Services;
using Microsoft.EntityFrameworkCore;

namespace SyviNia.Data.Services;

/// <summary>EF Core-backed <see cref="ICompanyService"/> — the single-row company profile.</summary>
public sealed class CompanyService : ICompanyService
{
    private readonly IDbContextFactory<SyviNiaDbContext> _contextFactory;

    public CompanyService(IDbContextFactory<SyviNiaDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    public async Task<Company?> GetAsync(CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // Single row by design — see ICompanyService.
        return await context.Companies.AsNoTracking().FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<bool> NeedsOnboardingAsync(CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // This is true only when the table has no rows, so any saved profile ends onboarding.
        return !await context.Companies.AnyAsync(cancellationToken);
    }

    public async Task<Company> SaveAsync(Company company, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        var existing = await context.Companies.FirstOrDefaultAsync(cancellationToken);
        // The first save inserts the caller's instance as given.
        if (existing is null)
        {
            context.Companies.Add(company);
        }
        else
        {
            // Only these profile fields are copied. Any other property on the caller's instance is
            // ignored, and the stored row keeps its own value.
            existing.LegalName = company.LegalName;
            existing.DisplayName = company.DisplayName;
            existing.Street = company.Street;
            existing.City = company.City;
            existing.State = company.State;
            existing.PostalCode = company.PostalCode;
            existing.TaxId = company.TaxId;
            existing.TaxIdKind = company.TaxIdKind;
            existing.FiscalYearStartMonth = company.FiscalYearStartMonth;

            // The caller's instance must be the tracked one: refreshing the caller's RowVersion
            // from a throwaway instance would raise a concurrency error on the next save.
            company = existing;
        }

        await context.SaveChangesAsync(cancellationToken);

        // On update this is the tracked stored row rather than the argument, so callers should go
        // on with the returned object.
        return company;
    }
}
