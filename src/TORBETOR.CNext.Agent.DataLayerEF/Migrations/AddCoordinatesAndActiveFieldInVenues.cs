/*
 * Adds a free-text Coordinates column and a required Active flag to dbo.Venues; Down removes both.
 */
namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddCoordinatesAndActiveFieldInVenues : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Venues", "Coordinates", c => c.String());
            // The default gives every existing venue Active = false, so the non-null column can be
            // added to a populated table.
            AddColumn("dbo.Venues", "Active", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Venues", "Active");
            DropColumn("dbo.Venues", "Coordinates");
        }
    }
}
