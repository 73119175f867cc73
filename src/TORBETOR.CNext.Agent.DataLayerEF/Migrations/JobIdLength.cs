/*
 * Limits JobId, already a string after the earlier migration, to 200 characters; Up fails if a
 * stored value is longer.
 */
namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class JobIdLength : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.JobMonitoringMessage", "JobId", c => c.String(nullable: false, maxLength: 200));
        }
        
        public override void Down()
        {
            // Back to unbounded nvarchar(max).
            AlterColumn("dbo.JobMonitoringMessage", "JobId", c => c.String(nullable: false));
        }
    }
}
