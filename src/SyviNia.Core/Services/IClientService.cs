/*
 * Declares async client operations in the same shape as the category contract but with no type
 * filter: list, fetch by id, add, update and delete by id.
 */
using SyviNia.Core.Models;

namespace SyviNia.Core.Services;

public interface IClientService
{
    Task<IReadOnlyList<Client>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<Client?> GetAsync(int id, CancellationToken cancellationToken = default);
    Task<Client> AddAsync(Client client, CancellationToken cancellationToken = default);
    Task<Client> UpdateAsync(Client client, CancellationToken cancellationToken = default);
    Task DeleteAsync(int id, CancellationToken cancellationToken = default);
}
