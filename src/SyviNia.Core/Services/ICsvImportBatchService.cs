/*
 * Declares async storage of CSV import batch records: list, fetch by id, add and delete by id; the
 * contract has no update method.
 */
using SyviNia.Core.Models;

namespace SyviNia.Core.Services;

public interface ICsvImportBatchService
{
    Task<IReadOnlyList<CsvImportBatch>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<CsvImportBatch?> GetAsync(int id, CancellationToken cancellationToken = default);
    Task<CsvImportBatch> AddAsync(CsvImportBatch batch, CancellationToken cancellationToken = default);
    Task DeleteAsync(int id, CancellationToken cancellationToken = default);
}
