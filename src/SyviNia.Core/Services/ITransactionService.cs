/*
 * Declares async transaction storage: list all or within a DateOnly range, fetch by id, add,
 * update, delete by id, and bulk add.
 */
using SyviNia.Core.Models;

namespace SyviNia.Core.Services;

public interface ITransactionService
{
    Task<IReadOnlyList<Transaction>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Transaction>> GetInRangeAsync(DateOnly from, DateOnly to, CancellationToken cancellationToken = default);
    Task<Transaction?> GetAsync(int id, CancellationToken cancellationToken = default);
    Task<Transaction> AddAsync(Transaction transaction, CancellationToken cancellationToken = default);
    Task<Transaction> UpdateAsync(Transaction transaction, CancellationToken cancellationToken = default);
    Task DeleteAsync(int id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Bulk add accepts any IEnumerable and returns an int instead of the stored transactions that
    /// AddAsync returns.
    /// </summary>
    Task<int> AddRangeAsync(IEnumerable<Transaction> transactions, CancellationToken cancellationToken = default);
}
