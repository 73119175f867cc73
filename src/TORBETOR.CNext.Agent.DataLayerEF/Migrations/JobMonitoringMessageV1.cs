/*
 * Replaces the JobMonitoringMessage and JobMetadata tables with three tables: Message, plus Field
 * and Hop, which both hang off it. Up removes the old foreign keys and indexes, creates the new
 * tables, and then drops the old ones. Down rebuilds the old tables, removes the new constraints,
 * indexes and tables, and then restores the old indexes and keys. Each method undoes what the
 * other does, step for step.
 */
namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class JobMonitoringMessageV1 : DbMigration
    {
        public override void Up()
        {
            // The keys go first because a table that another table's foreign key points to cannot
            // be dropped. JobMetadata.Id references JobMonitoringMessage, and JobMonitoringMessage
            // references Account.
            DropForeignKey("dbo.JobMonitoringMessage", "AccountId", "dbo.Account");
            DropForeignKey("dbo.JobMetadata", "Id", "dbo.JobMonitoringMessage");
            // These indexes only serve the foreign key columns removed above, so they are removed
            // explicitly alongside them.
            DropIndex("dbo.JobMetadata", new[] { "Id" });
            DropIndex("dbo.JobMonitoringMessage", new[] { "AccountId" });
            // The primary key is (MessageSequenceNumber, Path), so one message holds at most one
            // row per path. The Id column is required but is not part of the key.
            CreateTable(
                "dbo.Field",
                c => new
                    {
                        MessageSequenceNumber = c.Long(nullable: false),
                        Path = c.String(nullable: false, maxLength: 1024),
                        Value = c.String(maxLength: 1024),
                        Id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.MessageSequenceNumber, t.Path })
                .ForeignKey("dbo.Message", t => t.MessageSequenceNumber)
                .Index(t => t.MessageSequenceNumber);
            
            // Rows are keyed by the identity SequenceNumber, a long, rather than by the Guid Id.
            // Field and Hop link to SequenceNumber. Every message must belong to an existing
            // Account.
            CreateTable(
                "dbo.Message",
                c => new
                    {
                        SequenceNumber = c.Long(nullable: false, identity: true),
                        Id = c.Guid(nullable: false),
                        AccountId = c.Int(nullable: false),
                        Type = c.String(nullable: false),
                        ApplicationId = c.Guid(),
                        Timestamp = c.DateTimeOffset(nullable: false, precision: 7),
                        Source = c.String(maxLength: 200),
                    })
                .PrimaryKey(t => t.SequenceNumber)
                .ForeignKey("dbo.Account", t => t.AccountId)
                .Index(t => t.AccountId);
            
            // The three-column key allows one row per message, Name and Property combination.
            // Application is the only column that can be null.
            CreateTable(
                "dbo.Hop",
                c => new
                    {
                        MessageSequenceNumber = c.Long(nullable: false),
                        Name = c.String(nullable: false, maxLength: 200),
                        Property = c.String(nullable: false, maxLength: 200),
                        Application = c.String(),
                        Id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.MessageSequenceNumber, t.Name, t.Property })
                .ForeignKey("dbo.Message", t => t.MessageSequenceNumber)
                .Index(t => t.MessageSequenceNumber);
            
            // These drops succeed because the foreign key between the two tables was already
            // removed at the top of Up.
            DropTable("dbo.JobMetadata");
            DropTable("dbo.JobMonitoringMessage");
        }
        
        public override void Down()
        {
            // The old tables are recreated without their foreign keys. Those keys are added at the
            // end, after the new tables are gone.
            CreateTable(
                "dbo.JobMonitoringMessage",
                c => new
                    {
                        Id = c.Long(nullable: false, identity: true),
                        MessageType = c.String(nullable: false, maxLength: 200),
                        JobType = c.String(nullable: false, maxLength: 200),
                        JobName = c.String(nullable: false, maxLength: 1024),
                        JobDetails = c.String(nullable: false),
                        JobTimestamp = c.DateTimeOffset(nullable: false, precision: 7),
                        JobDuration = c.Decimal(nullable: false, precision: 18, scale: 2),
                        AccountId = c.Int(nullable: false),
                        UserName = c.String(nullable: false, maxLength: 1024),
                        Password = c.String(nullable: false, maxLength: 1024),
                        ReceivedFrom = c.String(nullable: false, maxLength: 1024),
                        ReceivedFromIP = c.String(nullable: false, maxLength: 15),
                        ReceivedFromAccount = c.String(nullable: false, maxLength: 50),
                        Status = c.String(maxLength: 100),
                        InsertTimestamp = c.DateTimeOffset(nullable: false, precision: 7),
                        MessageContent = c.String(nullable: false, maxLength: 1024),
                        ErrorMessage = c.String(maxLength: 200),
                    })
                .PrimaryKey(t => t.Id);
            
            // The composite key (Id, Key) allows each metadata key once per message. SortOrder
            // keeps the original ordering.
            CreateTable(
                "dbo.JobMetadata",
                c => new
                    {
                        Id = c.Long(nullable: false),
                        Key = c.String(nullable: false, maxLength: 200),
                        Value = c.String(maxLength: 1024),
                        SortOrder = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.Id, t.Key });
            // Field and Hop both reference Message, so all three keys must go before any of the
            // new tables can be dropped.
            DropForeignKey("dbo.Field", "MessageSequenceNumber", "dbo.Message");
            DropForeignKey("dbo.Hop", "MessageSequenceNumber", "dbo.Message");
            DropForeignKey("dbo.Message", "AccountId", "dbo.Account");
            DropIndex("dbo.Hop", new[] { "MessageSequenceNumber" });
            DropIndex("dbo.Message", new[] { "AccountId" });
            DropIndex("dbo.Field", new[] { "MessageSequenceNumber" });
            DropTable("dbo.Hop");
            DropTable("dbo.Message");
            DropTable("dbo.Field");
            // The indexes on the foreign key columns are restored before the keys themselves,
            // mirroring what Up removed.
            CreateIndex("dbo.JobMonitoringMessage", "AccountId");
            CreateIndex("dbo.JobMetadata", "Id");
            // JobMetadata.Id is a long, matching the identity Id of JobMonitoringMessage that it
            // points to.
            AddForeignKey("dbo.JobMetadata", "Id", "dbo.JobMonitoringMessage", "Id");
            AddForeignKey("dbo.JobMonitoringMessage", "AccountId", "dbo.Account", "Id");
        }
    }
}
