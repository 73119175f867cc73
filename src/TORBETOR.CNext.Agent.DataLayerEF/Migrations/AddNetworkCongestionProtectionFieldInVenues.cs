/*
 * Adds a required Boolean NetworkCongestionProtection column to dbo.Venues; Down drops it along
 * with its values.
 */
namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddNetworkCongestionProtectionFieldInVenues : DbMigration
    {
        public override void Up()
        {
            // No default value is given here, unlike the explicit false on the Active column.
            AddColumn("dbo.Venues", "NetworkCongestionProtection", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Venues", "NetworkCongestionProtection");
        }
    }
}
