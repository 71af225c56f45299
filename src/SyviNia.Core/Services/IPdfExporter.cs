/*
 * Writes invoices and reports, together with company data, synchronously into a caller-supplied
 * stream; cash flow reuses the ProfitAndLoss report type, and only the profit-and-loss export
 * takes a tax rate percent.
 */
using SyviNia.Core.Models;
using SyviNia.Core.Reporting;

namespace SyviNia.Core.Services;

public interface IPdfExporter
{
    void WriteInvoice(Invoice invoice, Company company, Stream destination);
    void WriteProfitAndLoss(ProfitAndLoss report, Company company, decimal taxRatePercent, Stream destination);
    void WriteCashFlow(ProfitAndLoss report, Company company, Stream destination);
    void WriteScheduleC(ScheduleCWorksheet worksheet, Company company, Stream destination);
}
