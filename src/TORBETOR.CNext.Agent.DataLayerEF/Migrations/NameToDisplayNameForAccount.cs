/*
 * Renames the Account column Name to DisplayName, and Down renames it back; the stored values are
 * kept in both directions.
 */
namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class NameToDisplayNameForAccount : DbMigration
    {
        public override void Up()
        {
            RenameColumn(table: "dbo.Account", name: "Name", newName: "DisplayName");
        }
        
        public override void Down()
        {
            RenameColumn(table: "dbo.Account", name: "DisplayName", newName: "Name");
        }
    }
}
