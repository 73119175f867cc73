/*
 * Adds a required integer Index column to JobMetadata, and Down drops it again together with its
 * values.
 */
namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class SortedMetadata : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.JobMetadata", "Index", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.JobMetadata", "Index");
        }
    }
}
