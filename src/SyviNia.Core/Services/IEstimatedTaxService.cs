/*
 * Tracks estimated tax payments keyed by year and quarter: list a year's payments, record an
 * amount paid on a date with optional notes, or clear a quarter's payment.
 */
using SyviNia.Core.Models;

namespace SyviNia.Core.Services;

public interface IEstimatedTaxService
{
    Task<IReadOnlyList<EstimatedTaxPayment>> GetYearAsync(int year, CancellationToken cancellationToken = default);
    Task<EstimatedTaxPayment> RecordPaymentAsync(int year, int quarter, decimal amountPaid, DateOnly paidOn, string? notes = null, CancellationToken cancellationToken = default);
    Task ClearPaymentAsync(int year, int quarter, CancellationToken cancellationToken = default);
}
