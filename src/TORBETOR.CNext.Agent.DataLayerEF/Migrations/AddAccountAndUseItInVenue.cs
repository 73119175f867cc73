/*
 * Replaces the free-text LinkedAccount column on dbo.Venues with an AccountId foreign key to a new
 * dbo.Accounts table; Down undoes each step in the opposite order.
 */
namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddAccountAndUseItInVenue : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.Accounts",
                c => new
                    {
                        Id = c.String(nullable: false, maxLength: 128),
                        Name = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            // Length 128 matches Accounts.Id so the foreign key can be created; the column is
            // nullable, so a venue may have no account.
            AddColumn("dbo.Venues", "AccountId", c => c.String(maxLength: 128));
            CreateIndex("dbo.Venues", "AccountId");
            AddForeignKey("dbo.Venues", "AccountId", "dbo.Accounts", "Id");
            DropColumn("dbo.Venues", "LinkedAccount");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Venues", "LinkedAccount", c => c.String());
            // The key is dropped before its index and column, and Accounts is dropped last,
            // because the key ties Venues to that table.
            DropForeignKey("dbo.Venues", "AccountId", "dbo.Accounts");
            DropIndex("dbo.Venues", new[] { "AccountId" });
            DropColumn("dbo.Venues", "AccountId");
            DropTable("dbo.Accounts");
        }
    }
}
