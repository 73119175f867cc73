/*
 * Replaces the integer JobType of job monitoring messages with a string of up to 64 characters,
 * mapping 0 to 'transfer' and 1 to 'extraction'.
 */
namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class JobTypeToString : DbMigration
    {
        public override void Up()
        {
            // Renaming first frees the name JobType for the new column and keeps the old numbers
            // readable for both updates; JobTypeInt is dropped only after they have run.
            RenameColumn("dbo.JobMonitoringMessage", "JobType", "JobTypeInt");
            AddColumn("dbo.JobMonitoringMessage", "JobType", c => c.String(nullable: false, maxLength: 64));
            Sql("UPDATE dbo.JobMonitoringMessage SET JobType = 'transfer' WHERE JobTypeInt = 0", false);
            Sql("UPDATE dbo.JobMonitoringMessage SET JobType = 'extraction' WHERE JobTypeInt = 1", false);
            DropColumn("dbo.JobMonitoringMessage", "JobTypeInt");
        }
        
        public override void Down()
        {
            // As Up, the other way: 'transfer' gives the column's default 0 and 'extraction' 1.
            RenameColumn("dbo.JobMonitoringMessage", "JobType", "JobTypeString");
            AddColumn("dbo.JobMonitoringMessage", "JobType", c => c.Int(nullable: false));
            Sql("UPDATE dbo.JobMonitoringMessage SET JobType = 1 WHERE JobTypeString = 'extraction'", false);
            // The string column is dropped only after the update has read it.
            DropColumn("dbo.JobMonitoringMessage", "JobTypeString");
        }
    }
}
