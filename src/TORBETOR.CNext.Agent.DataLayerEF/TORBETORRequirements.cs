/*
 * Brings the connected database to compatibility level 100 and to the SQL_Latin1_General_CP1_CI_AS
 * collation. It reads the current settings first, so each ALTER DATABASE runs only when the value
 * differs.
 */
using System.Data.Entity;
using System.Data.SqlClient;

namespace TORBETOR.CNext.Agent.DataLayerEF
{
    public class TORBETORRequirements
	{
		public static void Apply(CNextAgentDbContext context)
		{
            var dbInfo = DbInfo.GetDbInfo(context);
            SetCompatibilityLevelTo100(context, dbInfo.CompatibilityLevel);
            SetCollationToSQL_Latin1_General_CP1_CI_AS(context, dbInfo.CollationName);
		}

        private static void SetCompatibilityLevelTo100(DbContext context, byte compatibilityLevel)
        {
	        if (compatibilityLevel == 100) return;

            // Opens its own SqlConnection from the context's connection string rather than using
            // the context's connection.
            using (var conn = new SqlConnection(context.Database.Connection.ConnectionString))
            {
                conn.Open();
                // The database name is bracket-quoted, with every ] doubled, so a name like a]b
                // becomes [a]]b].
                using (var command = new SqlCommand(@"ALTER DATABASE [" + context.Database.Connection.Database.Replace("]", "]]") + "] SET COMPATIBILITY_LEVEL = 100", conn))
                {
                    command.ExecuteNonQuery();
                }
                // Clears pooled connections so that later connections are opened anew after the
                // database setting changes.
                SqlConnection.ClearAllPools();
                conn.Close();
            }
        }

        private static void SetCollationToSQL_Latin1_General_CP1_CI_AS(DbContext context, string collationName)
        {
	        if (collationName == "SQL_Latin1_General_CP1_CI_AS") return;

            using (var conn = new SqlConnection(context.Database.Connection.ConnectionString))
            {
                conn.Open();
                using (var command = new SqlCommand(@"ALTER DATABASE [" + context.Database.Connection.Database.Replace("]", "]]") + "] COLLATE " + "SQL_Latin1_General_CP1_CI_AS", conn))
                {
                    command.ExecuteNonQuery();
                }
                SqlConnection.ClearAllPools();
                conn.Close();
            }
        }
	}
}
