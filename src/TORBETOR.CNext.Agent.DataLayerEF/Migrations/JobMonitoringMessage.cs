/*
 * Renames the Accounts and Venues tables to singular names and re-links Venue to Account. It also
 * creates JobMonitoringMessage and a JobMetadata key/value table that points at it. Down undoes
 * these steps in reverse, removing each foreign key before the table or name it refers to changes.
 */
namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class JobMonitoringMessage : DbMigration
    {
        public override void Up()
        {
            // The foreign key names both tables, so it is dropped before the renames and recreated
            // against the new names afterwards.
            DropForeignKey("dbo.Venues", "AccountId", "dbo.Accounts");
            RenameTable(name: "dbo.Accounts", newName: "Account");
            RenameTable(name: "dbo.Venues", newName: "Venue");
            AddForeignKey("dbo.Venue", "AccountId", "dbo.Account", "Id");
            // The composite key (Id, Key) allows one value per key for each message. Id is also
            // the foreign key to JobMonitoringMessage, and it is indexed.
            CreateTable(
                "dbo.JobMetadata",
                c => new
                    {
                        Id = c.Int(nullable: false),
                        Key = c.String(nullable: false, maxLength: 200),
                        Value = c.String(nullable: false, maxLength: 1024),
                    })
                .PrimaryKey(t => new { t.Id, t.Key })
                .ForeignKey("dbo.JobMonitoringMessage", t => t.Id)
                .Index(t => t.Id);
            
            // Every column except LogLevel is required. MetricValue keeps two decimal places,
            // leaving room for 16 integer digits.
            CreateTable(
                "dbo.JobMonitoringMessage",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CorrelationId = c.Guid(nullable: false),
                        JobName = c.String(nullable: false),
                        ReqMandantId = c.Int(nullable: false),
                        FileModificationTime = c.DateTimeOffset(nullable: false, precision: 7),
                        MetricValue = c.Decimal(nullable: false, precision: 18, scale: 2),
                        FileSizeBytes = c.Int(nullable: false),
                        ExceptionClass = c.String(nullable: false),
                        Message = c.String(nullable: false),
                        StackTrace = c.String(nullable: false),
                        MachineIdentifier = c.String(nullable: false),
                        Source = c.String(nullable: false),
                        LogLevel = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        public override void Down()
        {
            // The foreign key and index go first so that JobMonitoringMessage can be dropped while
            // JobMetadata still exists.
            DropForeignKey("dbo.JobMetadata", "Id", "dbo.JobMonitoringMessage");
            DropIndex("dbo.JobMetadata", new[] { "Id" });
            DropTable("dbo.JobMonitoringMessage");
            DropTable("dbo.JobMetadata");
            DropForeignKey("dbo.Venue", "AccountId", "dbo.Account");
            RenameTable(name: "dbo.Venue", newName: "Venues");
            RenameTable(name: "dbo.Account", newName: "Accounts");
            AddForeignKey("dbo.Venues", "AccountId", "dbo.Accounts", "Id");
        }
    }
}
