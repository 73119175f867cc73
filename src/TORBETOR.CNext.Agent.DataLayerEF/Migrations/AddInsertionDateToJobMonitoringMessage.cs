/*
 * Adds a required InsertionDate column to dbo.JobMonitoringMessage on Up and drops it on Down.
 */
namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddInsertionDateToJobMonitoringMessage : DbMigration
    {
        public override void Up()
        {
            // Precision 7 stores fractional seconds down to 100 ns.
            AddColumn("dbo.JobMonitoringMessage", "InsertionDate", c => c.DateTimeOffset(nullable: false, precision: 7));
        }
        
        public override void Down()
        {
            DropColumn("dbo.JobMonitoringMessage", "InsertionDate");
        }
    }
}
