using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Linq;
using System.Text.RegularExpressions;
using TORBETOR.CNext.Agent.DataLayerEF;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.DataLayerEF
{
    /// <summary>
    /// EF's configuration for the whole test run (App.config's codeConfigurationType): SQL Server's
    /// manifest token is answered without a server, so migrations can be scripted offline.
    /// </summary>
    public class OfflineSqlServerConfiguration : DbConfiguration
    {
        public OfflineSqlServerConfiguration() => SetManifestTokenResolver(new Sql2008TokenResolver());

        private class Sql2008TokenResolver : IManifestTokenResolver
        {
            public string ResolveManifestToken(DbConnection connection) => "2008";
        }
    }

    public class MigrationTests
    {
        [Fact]
        public void UpdateFromNothing_AppliesEveryMigrationInOrder_AndEndsOnTheCurrentModel()
        {
            // The agent's own migrations configuration (internal to DataLayerEF).
            var configuration = (DbMigrationsConfiguration)Activator.CreateInstance(
                typeof(CNextAgentDbContext).Assembly.GetType("TORBETOR.CNext.Agent.DataLayerEF.Migrations.Configuration"), true);
            var migrator = new DbMigrator(configuration);
            var ids = migrator.GetLocalMigrations().ToList();

            // No target: EF also checks that the last snapshot is the current model.
            var script = new MigratorScriptingDecorator(migrator).ScriptUpdate(DbMigrator.InitialDatabase, null);

            var inserted = Regex.Matches(script, @"INSERT \[dbo\]\.\[__MigrationHistory\]\([^)]*\)\s*VALUES \(N'([^']+)'")
                .Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            Assert.Equal(26, ids.Count);
            Assert.Equal(ids, inserted);
        }
    }
}
