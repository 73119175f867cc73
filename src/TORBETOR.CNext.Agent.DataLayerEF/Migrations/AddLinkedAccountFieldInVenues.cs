/*
 * Adds a nullable, unbounded string column LinkedAccount to dbo.Venues; Down drops it, discarding
 * any values stored there.
 */
namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddLinkedAccountFieldInVenues : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Venues", "LinkedAccount", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Venues", "LinkedAccount");
        }
    }
}
