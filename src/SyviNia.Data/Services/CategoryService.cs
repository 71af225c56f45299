/*
 * Reads and writes categories, opening a fresh context from the factory on every call so that no
 * entity stays tracked between calls. Reads are no-tracking and come back sorted. Add and update
 * return the same instance the caller passed in, after SaveChangesAsync has written any generated
 * values back onto it. Deletion loads the row first so it can refuse built-in categories.
 */
using SyviNia.Core.Models;
using SyviNia.Core.Services;
using Microsoft.EntityFrameworkCore;

namespace SyviNia.Data.Services;

/// <summary>
/// EF Core-backed <see cref="ICategoryService"/>. Built-in categories (<c>IsSystemDefault</c>)
/// are renameable and re-colourable like any other, but refuse deletion.
/// </summary>
public sealed class CategoryService : ICategoryService
{
    private readonly IDbContextFactory<SyviNiaDbContext> _contextFactory;

    public CategoryService(IDbContextFactory<SyviNiaDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    public async Task<IReadOnlyList<Category>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // Sorted by Type first, then by Name within each type.
        return await context.Categories.AsNoTracking()
            .OrderBy(c => c.Type).ThenBy(c => c.Name)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<Category>> GetByTypeAsync(EntryType type,
                                                               CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        return await context.Categories.AsNoTracking()
            .Where(c => c.Type == type)
            .OrderBy(c => c.Name)
            .ToListAsync(cancellationToken);
    }

    public async Task<Category?> GetAsync(int id, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        return await context.Categories.AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == id, cancellationToken);
    }

    public async Task<Category> AddAsync(Category category, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // SaveChangesAsync writes generated values back onto this same instance, which is why it
        // is returned unchanged.
        context.Categories.Add(category);
        await context.SaveChangesAsync(cancellationToken);

        return category;
    }

    public async Task<Category> UpdateAsync(Category category, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // Update attaches the detached instance and marks it modified, so every column is written
        // from the caller's values, not only the ones that changed.
        context.Categories.Update(category);
        await context.SaveChangesAsync(cancellationToken);

        return category;
    }

    public async Task DeleteAsync(int id, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        var category = await context.Categories.FirstOrDefaultAsync(c => c.Id == id, cancellationToken);
        // Deleting an unknown id does nothing and raises no error.
        if (category is null) return;

        // This check runs before Remove, so a built-in category throws and nothing is deleted.
        if (category.IsSystemDefault)
            throw new InvalidOperationException(
                $"'{category.Name}' is a built-in category and cannot be deleted.");

        context.Categories.Remove(category);
        await context.SaveChangesAsync(cancellationToken);
    }
}
