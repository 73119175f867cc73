/*
 * Creates dbo.ConfigParam, a key/value table keyed by a string of up to 128 characters, on Up and
 * drops it on Down.
 */
namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ManageParametersWithCodeFirst : DbMigration
    {
        public override void Up()
        {
            // Value has no length limit and may be null.
            CreateTable(
                "dbo.ConfigParam",
                c => new
                    {
                        Key = c.String(nullable: false, maxLength: 128),
                        Value = c.String(),
                    })
                .PrimaryKey(t => t.Key);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.ConfigParam");
        }
    }
}
