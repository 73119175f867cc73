namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class ManageAccountDateValidityAndLicensing : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            this.AddColumn("dbo.Account", "EndDateValidity", c => c.DateTimeOffset(false, 7));
            this.AddColumn("dbo.Account", "IsProperlyLicensed", c => c.Boolean(false));
        }
        
        public override void Down()
        {
            this.DropColumn("dbo.Account", "IsProperlyLicensed");
            this.DropColumn("dbo.Account", "EndDateValidity");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201704240755177_ManageAccountDateValidityAndLicensing"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        private readonly global::System.Resources.ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(ManageAccountDateValidityAndLicensing));
    }
}
