/*
 * Reshapes dbo.Notification: Up adds DetailedMessage and a required AllowHtml flag and drops Link;
 * Down reverses each step in reverse order.
 */
namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddFieldsInNotification : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Notification", "DetailedMessage", c => c.String());
            AddColumn("dbo.Notification", "AllowHtml", c => c.Boolean(nullable: false));
            DropColumn("dbo.Notification", "Link");
        }
        
        public override void Down()
        {
            // Link comes back empty; values dropped in Up are not restored.
            AddColumn("dbo.Notification", "Link", c => c.String());
            DropColumn("dbo.Notification", "AllowHtml");
            DropColumn("dbo.Notification", "DetailedMessage");
        }
    }
}
