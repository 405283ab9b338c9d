/*
 * EF Core context over the dispute award data: awards, perusers, commissioners and case management
 * officers, each a DbSet whose property name gives its table name by convention.
 */
using Microsoft.EntityFrameworkCore;
using JallaNo.Data.GeneratedModels;

namespace JallaNo.Data.DatabaseContext
{
    public class JallaNoContext : DbContext
    {
        public JallaNoContext(DbContextOptions<JallaNoContext> options) : base(options)
        {
        }

        public DbSet<DisputeAward> DisputeAward { get; set; }
        public DbSet<Peruser> Peruser { get; set; }
        public DbSet<Commissioner> Commissioner { get; set; }
        public DbSet<CaseManagementOfficer> CaseManagementOfficer { get; set; }
    }
}
