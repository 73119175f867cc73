/*
 * Adds a SQL step to a migration that drops the default constraint on one column. The constraint's
 * system-generated name is looked up in sys.default_constraints when the step runs.
 */
using System.Data.Entity.Migrations.Infrastructure;
using System.Data.Entity.Migrations.Model;

namespace TORBETOR.CNext.Agent.DataLayerEF
{
	public static class DbMigrationHelper
    {
        public static void DeleteDefaultConstraint(IDbMigration migration, string tableName, string colName, bool suppressTransaction = false)
        {
            // SuppressTransaction lets a caller run this step outside the migration's transaction.
            var op = new SqlOperation(string.Format(@"DECLARE @SQL varchar(1000)
            SET @SQL='ALTER TABLE {0} DROP CONSTRAINT ['+(SELECT name
            FROM sys.default_constraints
            WHERE parent_object_id = object_id('{0}')
            AND col_name(parent_object_id, parent_column_id) = '{1}')+']';
            PRINT @SQL;
            EXEC(@SQL);", tableName, colName)) { SuppressTransaction = suppressTransaction };
            migration.AddOperation(op);
        }
    }
}
