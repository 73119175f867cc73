/*
 * Makes JobMetadata.Value nullable while keeping its 1024-character limit.
 */
namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class MetadataValueNotRequired : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.JobMetadata", "Value", c => c.String(maxLength: 1024));
        }
        
        public override void Down()
        {
            // Restoring NOT NULL fails while any row still holds a null Value.
            AlterColumn("dbo.JobMetadata", "Value", c => c.String(nullable: false, maxLength: 1024));
        }
    }
}
