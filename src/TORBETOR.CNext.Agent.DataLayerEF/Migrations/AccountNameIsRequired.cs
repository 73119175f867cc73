/*
 * Makes dbo.Accounts.Name required, and Down lets it be null again.
 */
namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AccountNameIsRequired : DbMigration
    {
        public override void Up()
        {
            // This alteration fails while any existing account row has a null Name.
            AlterColumn("dbo.Accounts", "Name", c => c.String(nullable: false));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.Accounts", "Name", c => c.String());
        }
    }
}
