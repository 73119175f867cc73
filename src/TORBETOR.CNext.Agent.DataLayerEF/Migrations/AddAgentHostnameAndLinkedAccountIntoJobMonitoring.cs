/*
 * Adds a required agent hostname column and an optional account link to job monitoring messages,
 * and Down removes both again in reverse order.
 */
namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddAgentHostnameAndLinkedAccountIntoJobMonitoring : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.JobMonitoringMessage", "AgentHostname", c => c.String(nullable: false, maxLength: 1024));
            // AccountId is nullable, so a message may have no linked account; the index and the
            // foreign key to Account.Id that follow are built on this column.
            AddColumn("dbo.JobMonitoringMessage", "AccountId", c => c.String(maxLength: 200));
            CreateIndex("dbo.JobMonitoringMessage", "AccountId");
            AddForeignKey("dbo.JobMonitoringMessage", "AccountId", "dbo.Account", "Id");
        }
        
        public override void Down()
        {
            // The foreign key is dropped before its index and column, undoing Up's steps in the
            // opposite order.
            DropForeignKey("dbo.JobMonitoringMessage", "AccountId", "dbo.Account");
            DropIndex("dbo.JobMonitoringMessage", new[] { "AccountId" });
            DropColumn("dbo.JobMonitoringMessage", "AccountId");
            DropColumn("dbo.JobMonitoringMessage", "AgentHostname");
        }
    }
}
