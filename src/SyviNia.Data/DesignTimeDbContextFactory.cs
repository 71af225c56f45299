/*
 * Gives EF Core design-time tooling a SyviNiaDbContext on a fixed SQLite file, separate from the
 * runtime database path.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace SyviNia.Data;

internal sealed class DesignTimeDbContextFactory : IDesignTimeDbContextFactory<SyviNiaDbContext>
{
    public SyviNiaDbContext CreateDbContext(string[] args)
    {
        var options = new DbContextOptionsBuilder<SyviNiaDbContext>()
            .UseSqlite("Data Source=syvinia-design-time.db")
            .Options;

        return new SyviNiaDbContext(options);
    }
}
