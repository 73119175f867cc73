namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class ModifyJobMonitoringMessage : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            AddColumn("dbo.JobMonitoringMessage", "JobId", c => c.Int(nullable: false));
            AddColumn("dbo.JobMonitoringMessage", "CorrelationKey", c => c.String(nullable: false));
            DropColumn("dbo.JobMonitoringMessage", "CorrelationId");
        }
        
        public override void Down()
        {
            AddColumn("dbo.JobMonitoringMessage", "CorrelationId", c => c.Guid(nullable: false));
            DropColumn("dbo.JobMonitoringMessage", "CorrelationKey");
            DropColumn("dbo.JobMonitoringMessage", "JobId");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201705090754045_ModifyJobMonitoringMessage"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        private readonly global::System.Resources.ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(ModifyJobMonitoringMessage));
    }
}
