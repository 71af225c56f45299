/*
 * Declares async category operations: list all or filter by EntryType, fetch by integer id, add,
 * update and delete by id.
 */
using SyviNia.Core.Models;

namespace SyviNia.Core.Services;

public interface ICategoryService
{
    Task<IReadOnlyList<Category>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Category>> GetByTypeAsync(EntryType type, CancellationToken cancellationToken = default);
    /// <summary>
    /// The result is nullable, so callers must handle a null category.
    /// </summary>
    Task<Category?> GetAsync(int id, CancellationToken cancellationToken = default);
    Task<Category> AddAsync(Category category, CancellationToken cancellationToken = default);
    Task<Category> UpdateAsync(Category category, CancellationToken cancellationToken = default);
    Task DeleteAsync(int id, CancellationToken cancellationToken = default);
}
