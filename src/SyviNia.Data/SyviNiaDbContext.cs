/*
 * Maps the domain models onto one SQLite database. It sets the one key that convention cannot find
 * and the unique year-and-quarter index. It stores import times as integers and chooses, for each
 * relation, whether deleting the parent cascades, clears the link or is refused. The InitialCreate
 * migration builds the same keys, index and delete rules.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using SyviNia.Core.Models;

namespace SyviNia.Data;

/// <summary>The books, as one SQLite database.</summary>
public sealed class SyviNiaDbContext(DbContextOptions<SyviNiaDbContext> options) : DbContext(options)
{
    public DbSet<AppSetting> AppSettings => Set<AppSetting>();
    public DbSet<Category> Categories => Set<Category>();
    public DbSet<Client> Clients => Set<Client>();
    public DbSet<Company> Companies => Set<Company>();
    public DbSet<CsvImportBatch> CsvImportBatches => Set<CsvImportBatch>();
    public DbSet<EstimatedTaxPayment> EstimatedTaxPayments => Set<EstimatedTaxPayment>();
    public DbSet<Invoice> Invoices => Set<Invoice>();
    public DbSet<InvoiceLineItem> InvoiceLineItems => Set<InvoiceLineItem>();
    public DbSet<Transaction> Transactions => Set<Transaction>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // AppSetting is keyed by its Key property, which EF Core's Id convention does not pick up,
        // so the key has to be named here.
        modelBuilder.Entity<AppSetting>().HasKey(setting => setting.Key);

        modelBuilder.Entity<EstimatedTaxPayment>()
            .HasIndex(payment => new { payment.Year, payment.Quarter }).IsUnique();

        // SQLite cannot order by DateTimeOffset, so it is stored as a sortable number.
        modelBuilder.Entity<CsvImportBatch>().Property(batch => batch.ImportedAt)
            .HasConversion(new DateTimeOffsetToBinaryConverter());

        // Line items go with their invoice; payments stay in the books without it.
        modelBuilder.Entity<Invoice>().HasMany(invoice => invoice.LineItems).WithOne(item => item.Invoice)
            .HasForeignKey(item => item.InvoiceId).OnDelete(DeleteBehavior.Cascade);
        // With SetNull, deleting an invoice clears InvoiceId on its payments, both in the database
        // and on payments already tracked by this context.
        modelBuilder.Entity<Invoice>().HasMany(invoice => invoice.Payments).WithOne(payment => payment.Invoice)
            .HasForeignKey(payment => payment.InvoiceId).OnDelete(DeleteBehavior.SetNull);

        // A client with invoices is kept; ClientService says so before the database would.
        modelBuilder.Entity<Client>().HasMany(client => client.Invoices).WithOne(invoice => invoice.Client)
            .HasForeignKey(invoice => invoice.ClientId).OnDelete(DeleteBehavior.Restrict);

        // Deleting a category or an import batch leaves its transactions in place with only the
        // reference cleared.
        modelBuilder.Entity<Category>().HasMany(category => category.Transactions).WithOne(transaction => transaction.Category)
            .HasForeignKey(transaction => transaction.CategoryId).OnDelete(DeleteBehavior.SetNull);
        modelBuilder.Entity<CsvImportBatch>().HasMany(batch => batch.Transactions).WithOne(transaction => transaction.ImportBatch)
            .HasForeignKey(transaction => transaction.ImportBatchId).OnDelete(DeleteBehavior.SetNull);
    }
}
