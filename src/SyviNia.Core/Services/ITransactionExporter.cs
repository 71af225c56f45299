/*
 * Asynchronously exports transactions, invoices or a profit-and-loss report to a file path rather
 * than a stream, unlike the stream-based PDF exporter.
 */
using SyviNia.Core.Models;
using SyviNia.Core.Reporting;

namespace SyviNia.Core.Services;

public interface ITransactionExporter
{
    Task ExportAsync(IReadOnlyList<Transaction> transactions, string path, CancellationToken cancellationToken = default);
    Task ExportInvoicesAsync(IReadOnlyList<Invoice> invoices, string path, CancellationToken cancellationToken = default);
    Task ExportProfitAndLossAsync(ProfitAndLoss report, string path, CancellationToken cancellationToken = default);
}
