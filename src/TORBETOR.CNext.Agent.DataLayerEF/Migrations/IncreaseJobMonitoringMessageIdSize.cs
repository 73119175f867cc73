/*
 * Widens the Id of job monitoring messages, and the JobMetadata Id that refers to it, from int to
 * long, and Down narrows both back to int. Each direction drops the foreign key, its index and
 * both primary keys, alters the columns, and then rebuilds those constraints in the opposite
 * order, because key and referenced columns cannot change type while they are constrained.
 */
namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class IncreaseJobMonitoringMessageIdSize : DbMigration
    {
        public override void Up()
        {
            // The foreign key must go first, or JobMonitoringMessage's primary key could not be
            // dropped while it is still referenced.
            DropForeignKey("dbo.JobMetadata", "Id", "dbo.JobMonitoringMessage");
            DropIndex("dbo.JobMetadata", new[] { "Id" });
            DropPrimaryKey("dbo.JobMetadata");
            DropPrimaryKey("dbo.JobMonitoringMessage");
            AlterColumn("dbo.JobMetadata", "Id", c => c.Long(nullable: false));
            AlterColumn("dbo.JobMonitoringMessage", "Id", c => c.Long(nullable: false, identity: true));
            // JobMetadata keeps its composite key of Id and Key, so one Id can appear with several
            // Key values.
            AddPrimaryKey("dbo.JobMetadata", new[] { "Id", "Key" });
            AddPrimaryKey("dbo.JobMonitoringMessage", "Id");
            CreateIndex("dbo.JobMetadata", "Id");
            AddForeignKey("dbo.JobMetadata", "Id", "dbo.JobMonitoringMessage", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.JobMetadata", "Id", "dbo.JobMonitoringMessage");
            DropIndex("dbo.JobMetadata", new[] { "Id" });
            DropPrimaryKey("dbo.JobMonitoringMessage");
            DropPrimaryKey("dbo.JobMetadata");
            // After narrowing back to int, no Id can be above 2,147,483,647, although Up allowed
            // larger values.
            AlterColumn("dbo.JobMonitoringMessage", "Id", c => c.Int(nullable: false, identity: true));
            AlterColumn("dbo.JobMetadata", "Id", c => c.Int(nullable: false));
            AddPrimaryKey("dbo.JobMonitoringMessage", "Id");
            AddPrimaryKey("dbo.JobMetadata", new[] { "Id", "Key" });
            CreateIndex("dbo.JobMetadata", "Id");
            AddForeignKey("dbo.JobMetadata", "Id", "dbo.JobMonitoringMessage", "Id");
        }
    }
}
