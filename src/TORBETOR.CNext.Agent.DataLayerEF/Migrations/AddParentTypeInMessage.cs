/*
 * Adds a nullable string column ParentType to dbo.Message; Down drops it, losing any values
 * written to it.
 */
namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddParentTypeInMessage : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Message", "ParentType", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Message", "ParentType");
        }
    }
}
