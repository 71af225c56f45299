/*
 * Brings the database schema up to date and, on the first run, adds a fixed set of built-in income
 * and expense categories, each tied to a Schedule C line. Each call creates its own context and
 * disposes it when the call ends.
 */
using Microsoft.EntityFrameworkCore;
using SyviNia.Core.Abstractions;
using SyviNia.Core.Models;

namespace SyviNia.Data;

/// <summary>Applies the migrations, then seeds the built-in categories once.</summary>
public sealed class DatabaseInitializer(IDbContextFactory<SyviNiaDbContext> contextFactory) : IDatabaseInitializer
{
    /// <summary>
    /// Income entries carry None, so they read as not reported. Each expense entry names a
    /// different Schedule C line.
    /// </summary>
    private static readonly (string Name, EntryType Type, ScheduleCLine Line)[] BuiltIn =
    [
        ("Sales", EntryType.Income, ScheduleCLine.None),
        ("Interest", EntryType.Income, ScheduleCLine.None),
        ("Other income", EntryType.Income, ScheduleCLine.None),
        ("Advertising", EntryType.Expense, ScheduleCLine.Advertising),
        ("Car and truck", EntryType.Expense, ScheduleCLine.CarAndTruck),
        ("Commissions and fees", EntryType.Expense, ScheduleCLine.CommissionsAndFees),
        ("Contract labor", EntryType.Expense, ScheduleCLine.Contract),
        ("Insurance", EntryType.Expense, ScheduleCLine.Insurance),
        ("Legal and professional", EntryType.Expense, ScheduleCLine.LegalAndProfessionalServices),
        ("Office expense", EntryType.Expense, ScheduleCLine.OfficeExpense),
        ("Equipment rental", EntryType.Expense, ScheduleCLine.RentVehiclesMachinery),
        ("Rent", EntryType.Expense, ScheduleCLine.RentOtherBusinessProperty),
        ("Repairs and maintenance", EntryType.Expense, ScheduleCLine.Repairs),
        ("Software and supplies", EntryType.Expense, ScheduleCLine.Supplies),
        ("Taxes and licenses", EntryType.Expense, ScheduleCLine.Taxes),
        ("Travel", EntryType.Expense, ScheduleCLine.TravelAndMeals),
        ("Meals", EntryType.Expense, ScheduleCLine.MealsExpensedAt50Percent),
        ("Bank fees", EntryType.Expense, ScheduleCLine.OtherExpenses),
    ];

    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Migrating first makes sure the Categories table exists before it is queried below.
        await context.Database.MigrateAsync(cancellationToken);

        // Any category flagged IsSystemDefault means seeding has already run, so later starts add
        // nothing. If every flagged row were deleted, the whole set would be seeded again.
        if (await context.Categories.AnyAsync(category => category.IsSystemDefault, cancellationToken))
        {
            return;
        }

        context.Categories.AddRange(BuiltIn.Select(entry => new Category
        {
            Name = entry.Name,
            Type = entry.Type,
            ScheduleCLine = entry.Line,
            IsSystemDefault = true,
        }));
        // All built-in categories are saved in a single SaveChanges call.
        await context.SaveChangesAsync(cancellationToken);
    }
}
