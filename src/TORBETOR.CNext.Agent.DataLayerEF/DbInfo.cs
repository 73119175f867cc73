/*
 * Reads the collation name and compatibility level of the database the context is connected to
 * from sys.databases. The column aliases map the result onto this class, and First throws if no
 * row matches the connection's database name.
 */
using System.Linq;

namespace TORBETOR.CNext.Agent.DataLayerEF
{
    public class DbInfo
    {
		public string CollationName { get; set; }
        public byte CompatibilityLevel { get; set; }

        public static DbInfo GetDbInfo(System.Data.Entity.DbContext context)
        {
	        return context.Database.SqlQuery<DbInfo>(
                    "SELECT collation_name as CollationName, compatibility_level as CompatibilityLevel FROM sys.databases WHERE name = @p0", context.Database.Connection.Database).First();
        }
    }
}
