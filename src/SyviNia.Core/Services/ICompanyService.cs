/*
 * Declares a single-company contract: GetAsync takes no id and may return null, and SaveAsync
 * returns the resulting company.
 */
using SyviNia.Core.Models;

namespace SyviNia.Core.Services;

public interface ICompanyService
{
    Task<Company?> GetAsync(CancellationToken cancellationToken = default);
    Task<bool> NeedsOnboardingAsync(CancellationToken cancellationToken = default);
    Task<Company> SaveAsync(Company company, CancellationToken cancellationToken = default);
}
