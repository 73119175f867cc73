using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace TORBETOR.CNext.Agent.DataLayerEF.Migrations
{
	[GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
	public sealed class InitialMigration : DbMigration, IMigrationMetadata
	{
		private readonly ResourceManager Resources = new ResourceManager(typeof(InitialMigration));

		string IMigrationMetadata.Id
		{
			get
			{
				return "201703211609564_InitialMigration";
			}
		}

		string IMigrationMetadata.Source
		{
			get
			{
				return null;
			}
		}

		string IMigrationMetadata.Target
		{
			get
			{
				return Resources.GetString("Target");
			}
		}
		
		public override void Up()
		{
			CreateTable(
				"dbo.Venues",
				c => new
					{
						Id = c.Int(nullable: false, identity: true),
						Name = c.String(nullable: false, maxLength: 15),
						Number = c.String(),
						NumberOfRetry = c.Int(nullable: false),
						CompanyName = c.String(nullable: false, maxLength: 50),
					})
				.PrimaryKey(t => t.Id);
			
		}
		
		public override void Down()
		{
			DropTable("dbo.Venues");
		}
	}
}
