using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.SqlServer;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TORBETOR.CNext.Agent.DataLayerEF;
using TORBETOR.CNext.Agent.DataLayerEF.Migrations;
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
        // The agent's own migrations configuration (internal to DataLayerEF).
        private static DbMigrator Migrator() => new DbMigrator((DbMigrationsConfiguration)Activator.CreateInstance(
            typeof(CNextAgentDbContext).Assembly.GetType("TORBETOR.CNext.Agent.DataLayerEF.Migrations.Configuration"), true));

        [Fact]
        public void UpdateFromNothing_AppliesEveryMigrationInOrder_AndEndsOnTheCurrentModel()
        {
            var migrator = Migrator();
            var ids = migrator.GetLocalMigrations().ToList();

            // No target: EF also checks that the last snapshot is the current model.
            var script = new MigratorScriptingDecorator(migrator).ScriptUpdate(DbMigrator.InitialDatabase, null);

            var inserted = Regex.Matches(script, @"INSERT \[dbo\]\.\[__MigrationHistory\]\([^)]*\)\s*VALUES \(N'([^']+)'")
                .Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            Assert.Equal(26, ids.Count);
            Assert.Equal(ids, inserted);
        }

        [Fact]
        public void JobTypeToStringDown_TurnsTheTextTypesBackIntoNumbers()
        {
            var migration = new JobTypeToString();
            migration.Down();
            var operations = (IEnumerable<MigrationOperation>)typeof(DbMigration).GetProperty("Operations", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(migration);

            var sql = new SqlServerMigrationSqlGenerator().Generate(operations, "2008").Select(s => s.Sql).ToList();

            var update = sql.IndexOf("UPDATE dbo.JobMonitoringMessage SET JobType = 1 WHERE JobTypeString = 'extraction'");
            Assert.InRange(update, sql.FindIndex(s => s.Contains("'JobTypeString'")) + 1, sql.FindIndex(s => s.Contains("DROP COLUMN [JobTypeString]")) - 1);
        }
    }
}
