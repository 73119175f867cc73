/*
 * Caps text columns that had no length limit, so they map to bounded nvarchar instead of
 * nvarchar(max), and Down undoes each change in reverse order. The default constraint on
 * CorrelationKey is removed first because SQL Server will not change a column's type while a
 * default is bound to it.
 */
namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AvoidVarcharMax : DbMigration
    {
        public override void Up()
        {
            // Null stays allowed here; any stored value longer than 200 characters makes the alter
            // fail rather than truncate.
            AlterColumn("dbo.ConfigParam", "Value", c => c.String(maxLength: 200));

            // Must stay ahead of the CorrelationKey alter below.
            DbMigrationHelper.DeleteDefaultConstraint(this, "dbo.JobMonitoringMessage", "CorrelationKey");

            AlterColumn("dbo.JobMonitoringMessage", "CorrelationKey", c => c.String(nullable: false, maxLength: 200));
            AlterColumn("dbo.JobMonitoringMessage", "ClientApplicationVersion", c => c.String(nullable: false, maxLength: 1024));
            AlterColumn("dbo.JobMonitoringMessage", "VenueName", c => c.String(nullable: false, maxLength: 15));
            AlterColumn("dbo.JobMonitoringMessage", "VenueLocation", c => c.String(nullable: false, maxLength: 50));
            AlterColumn("dbo.JobMonitoringMessage", "VenueCoordinates", c => c.String(maxLength: 100));
            AlterColumn("dbo.Venue", "Coordinates", c => c.String(maxLength: 100));
        }

        public override void Down()
        {
            // String() without maxLength widens back to nvarchar(max), so no data is lost.
            AlterColumn("dbo.Venue", "Coordinates", c => c.String());
            AlterColumn("dbo.JobMonitoringMessage", "VenueCoordinates", c => c.String());
            AlterColumn("dbo.JobMonitoringMessage", "VenueLocation", c => c.String(nullable: false));
            AlterColumn("dbo.JobMonitoringMessage", "VenueName", c => c.String(nullable: false));
            AlterColumn("dbo.JobMonitoringMessage", "ClientApplicationVersion", c => c.String(nullable: false));
            AlterColumn("dbo.JobMonitoringMessage", "CorrelationKey", c => c.String(nullable: false));
            AlterColumn("dbo.ConfigParam", "Value", c => c.String());
        }
    }
}
