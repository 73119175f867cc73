/*
 * Creates the dbo.Notification table keyed by a Guid Id, with each row tied to an account through
 * AccountId, and Down removes it again.
 */
namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddNotificationTable : DbMigration
    {
        public override void Up()
        {
            // Id has no identity or default, so inserts must supply the Guid; Title, Message and
            // Tag are required, Action is capped at 200 characters, and the AccountId index backs
            // the foreign key to dbo.Account.
            CreateTable(
                "dbo.Notification",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        AccountId = c.Int(nullable: false),
                        Title = c.String(nullable: false),
                        Message = c.String(nullable: false),
                        Tag = c.String(nullable: false),
                        Link = c.String(),
                        CreatedAt = c.DateTimeOffset(nullable: false, precision: 7),
                        ReportId = c.String(),
                        ReportIds = c.String(),
                        Severity = c.String(),
                        Type = c.String(),
                        TimeInUTC = c.String(),
                        TimeInUserPreferredTimeZone = c.String(),
                        UserTimeZoneId = c.String(),
                        Action = c.String(maxLength: 200),
                        IsAcknowledged = c.DateTimeOffset(nullable: false, precision: 7),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Account", t => t.AccountId)
                .Index(t => t.AccountId);
            
        }
        
        public override void Down()
        {
            // Reverses Up in the opposite order: constraint, then index, then the table and all
            // its rows.
            DropForeignKey("dbo.Notification", "AccountId", "dbo.Account");
            DropIndex("dbo.Notification", new[] { "AccountId" });
            DropTable("dbo.Notification");
        }
    }
}
