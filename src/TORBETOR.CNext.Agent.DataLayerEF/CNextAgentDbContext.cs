/*
 * Entity Framework context for the agent database, opened from the connection string named
 * CNextAgentConnectionString. The repositories and the unit of work all work through it, and each
 * new instance registers the initializer that migrates the database to the latest version.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.SqlClient;
using TORBETOR.CNext.Agent.DataLayerEF;
using TORBETOR.CNext.Agent.DataLayerEF.Migrations;
using TORBETOR.CNext.Agent.Domain;

namespace TORBETOR.CNext.Agent.DataLayerEF
{
    public class CNextAgentDbContext : DbContext
    {
        public CNextAgentDbContext() : base("Name=CNextAgentConnectionString")
        {
            // The initializer is registered on every construction; Entity Framework applies
            // pending migrations from Configuration when this context type first uses the
            // database.
            Database.SetInitializer<CNextAgentDbContext>(new MigrateDatabaseToLatestVersion<CNextAgentDbContext, Configuration>());
        }

        public DbSet<Venue> Venues { get; set; }
        public DbSet<Account> Accounts { get; set; }
        public DbSet<Message> JobMonitoringMessages { get; set; }
        public DbSet<Field> Fields { get; set; }
        public DbSet<Hop> Hops { get; set; }
        public DbSet<ConfigParam> ConfigParams { get; set; }
        public DbSet<Notification> Notifications { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Table names follow the unpluralized class names (Message, Field, Hop), and cascade
            // deletes are off, so child rows must be deleted before their parent, as
            // MessageRepository does.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            modelBuilder.Conventions.Remove<OneToManyCascadeDeleteConvention>();
            modelBuilder.Conventions.Remove<ManyToManyCascadeDeleteConvention>();
        }
    }
}
