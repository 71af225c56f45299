/*
 * Declares async invoice operations: add, update, get and delete by integer id, plus numbering and
 * lifecycle actions (mark as sent, mark as paid on a date, record a payment amount, duplicate with
 * a new issue date), each returning the resulting invoice.
 */
using SyviNia.Core.Models;

namespace SyviNia.Core.Services;

public interface IInvoiceService
{
    Task<IReadOnlyList<Invoice>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<Invoice?> GetAsync(int id, CancellationToken cancellationToken = default);
    Task<Invoice> AddAsync(Invoice invoice, CancellationToken cancellationToken = default);
    Task<Invoice> UpdateAsync(Invoice invoice, CancellationToken cancellationToken = default);
    Task DeleteAsync(int id, CancellationToken cancellationToken = default);
    /// <summary>
    /// The number comes back as a string, separate from the integer id that the other methods use.
    /// </summary>
    Task<string> GetNextNumberAsync(CancellationToken cancellationToken = default);
    Task<Invoice> MarkAsSentAsync(int id, CancellationToken cancellationToken = default);
    Task<Invoice> MarkAsPaidAsync(int id, DateOnly paidOn, CancellationToken cancellationToken = default);
    Task<Invoice> RecordPaymentAsync(int id, decimal amount, DateOnly paidOn, CancellationToken cancellationToken = default);
    Task<Invoice> DuplicateAsync(int id, DateOnly issueDate, CancellationToken cancellationToken = default);
}
