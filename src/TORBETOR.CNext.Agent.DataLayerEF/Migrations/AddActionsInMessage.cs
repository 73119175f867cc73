/*
 * Adds a nullable string column ActionsAsString to dbo.Message; Down drops it again, discarding
 * any values stored there.
 */
namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddActionsInMessage : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Message", "ActionsAsString", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Message", "ActionsAsString");
        }
    }
}
