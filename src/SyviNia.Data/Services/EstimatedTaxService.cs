/*
 * Tracks estimated tax payments by year and quarter. GetYearAsync returns one entry for each
 * quarter in EstimatedTaxQuarters.All, in that order. It uses the stored payment where one exists
 * and an unsaved blank entry otherwise. RecordPaymentAsync upserts the row for a year and quarter,
 * and ClearPaymentAsync deletes it, so a cleared quarter comes back as a blank entry.
 */
using SyviNia.Core.Models;
using SyviNia.Core.Services;
using Microsoft.EntityFrameworkCore;

namespace SyviNia.Data.Services;

/// <summary>EF Core-backed <see cref="IEstimatedTaxService"/>.</summary>
public sealed class EstimatedTaxService : IEstimatedTaxService
{
    private readonly IDbContextFactory<SyviNiaDbContext> _contextFactory;

    public EstimatedTaxService(IDbContextFactory<SyviNiaDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    public async Task<IReadOnlyList<EstimatedTaxPayment>> GetYearAsync(int year,
                                                                       CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        var recorded = await context.EstimatedTaxPayments.AsNoTracking()
            .Where(payment => payment.Year == year)
            .ToDictionaryAsync(payment => payment.Quarter, cancellationToken);

        return EstimatedTaxQuarters.All
            .Select(quarter => recorded.TryGetValue(quarter, out var payment)
                ? payment
                : new EstimatedTaxPayment { Year = year, Quarter = quarter })
            .ToList();
    }

    public async Task<EstimatedTaxPayment> RecordPaymentAsync(int year, int quarter, decimal amountPaid,
                                                              DateOnly paidOn, string? notes = null,
                                                              CancellationToken cancellationToken = default)
    {
        // The quarter must be 1 to 4 and the amount zero or more, while the year is taken as
        // given. Both checks run before any context is opened.
        if (quarter is < 1 or > 4)
            throw new ArgumentOutOfRangeException(nameof(quarter), quarter, "Quarters run from 1 to 4.");
        if (amountPaid < 0)
            throw new ArgumentOutOfRangeException(nameof(amountPaid), amountPaid,
                "A payment cannot be negative.");

        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        var existing = await context.EstimatedTaxPayments
            .FirstOrDefaultAsync(p => p.Year == year && p.Quarter == quarter, cancellationToken);

        // Reuses the row for this year and quarter if it exists, otherwise adds a new one, and
        // then overwrites its fields either way.
        if (existing is null)
        {
            existing = new EstimatedTaxPayment { Year = year, Quarter = quarter };
            context.EstimatedTaxPayments.Add(existing);
        }

        existing.AmountPaid = amountPaid;
        existing.PaidOn = paidOn;
        // Blank or whitespace-only notes are stored as null, and other notes are trimmed, so "
        // paid online " becomes "paid online".
        existing.Notes = string.IsNullOrWhiteSpace(notes) ? null : notes.Trim();

        await context.SaveChangesAsync(cancellationToken);

        return existing;
    }

    public async Task ClearPaymentAsync(int year, int quarter, CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // Runs as one delete statement without loading rows, so clearing a quarter with no payment
        // does nothing.
        await context.EstimatedTaxPayments
            .Where(payment => payment.Year == year && payment.Quarter == quarter)
            .ExecuteDeleteAsync(cancellationToken);
    }
}
