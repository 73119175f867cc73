/*
 * Turns JobMonitoringMessage.JobId from an int into an unbounded, non-null string, dropping its
 * default constraint first so the type change is allowed.
 */
namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ChangeJobMonitoringMessageJobIdType : DbMigration
    {
        public override void Up()
        {
            DbMigrationHelper.DeleteDefaultConstraint(this, "dbo.JobMonitoringMessage", "JobId");

            AlterColumn("dbo.JobMonitoringMessage", "JobId", c => c.String(nullable: false));
        }
        
        public override void Down()
        {
            // Fails if any JobId holds non-numeric text.
            AlterColumn("dbo.JobMonitoringMessage", "JobId", c => c.Int(nullable: false, defaultValue: 0));
        }
    }
}
