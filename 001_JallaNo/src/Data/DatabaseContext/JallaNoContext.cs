using System;
using Microsoft.EntityFrameworkCore;
using JallaNo.Data.GeneratedModels;

namespace JallaNo.Data.DatabaseContext
{
    public class JallaNoContext : DbContext
    {
        // The code stores DateTime.Now (local time), which Npgsql accepts only in legacy mode.
        static JallaNoContext()
        {
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        }

        public JallaNoContext(DbContextOptions<JallaNoContext> options) : base(options)
        {
        }

        public DbSet<DisputeAward> DisputeAward { get; set; }
        public DbSet<Peruser> Peruser { get; set; }
        public DbSet<Commissioner> Commissioner { get; set; }
        public DbSet<CaseManagementOfficer> CaseManagementOfficer { get; set; }
    }
}
