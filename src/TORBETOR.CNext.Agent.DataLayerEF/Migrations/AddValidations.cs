namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddValidations : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            DropForeignKey("dbo.Venue", "AccountId", "dbo.Account");
            DropIndex("dbo.Venue", new[] { "AccountId" });
            DropPrimaryKey("dbo.Account");
            AlterColumn("dbo.Account", "Id", c => c.String(nullable: false, maxLength: 200));
            AlterColumn("dbo.Account", "Name", c => c.String(nullable: false, maxLength: 1024));
            AlterColumn("dbo.JobMonitoringMessage", "CorrelationLabel", c => c.String(nullable: false, maxLength: 1024));
            AlterColumn("dbo.JobMonitoringMessage", "ClientApplication", c => c.String(nullable: false, maxLength: 1024));
            AlterColumn("dbo.JobMonitoringMessage", "ClientHostname", c => c.String(nullable: false, maxLength: 1024));
            AlterColumn("dbo.Venue", "Description", c => c.String(maxLength: 1024));
            AlterColumn("dbo.Venue", "AccountId", c => c.String(maxLength: 200));
            AddPrimaryKey("dbo.Account", "Id");
            CreateIndex("dbo.Venue", "AccountId");
            AddForeignKey("dbo.Venue", "AccountId", "dbo.Account", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.Venue", "AccountId", "dbo.Account");
            DropIndex("dbo.Venue", new[] { "AccountId" });
            DropPrimaryKey("dbo.Account");
            AlterColumn("dbo.Venue", "AccountId", c => c.String(maxLength: 128));
            AlterColumn("dbo.Venue", "Description", c => c.String());
            AlterColumn("dbo.JobMonitoringMessage", "ClientHostname", c => c.String(nullable: false));
            AlterColumn("dbo.JobMonitoringMessage", "ClientApplication", c => c.String(nullable: false));
            AlterColumn("dbo.JobMonitoringMessage", "CorrelationLabel", c => c.String(nullable: false));
            AlterColumn("dbo.Account", "Name", c => c.String(nullable: false));
            AlterColumn("dbo.Account", "Id", c => c.String(nullable: false, maxLength: 128));
            AddPrimaryKey("dbo.Account", "Id");
            CreateIndex("dbo.Venue", "AccountId");
            AddForeignKey("dbo.Venue", "AccountId", "dbo.Account", "Id");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201705171408252_AddValidations"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        private readonly global::System.Resources.ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(AddValidations));
    }
}
