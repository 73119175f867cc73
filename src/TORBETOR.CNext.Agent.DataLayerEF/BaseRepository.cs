/*
 * Binds the shared generic repository base to CNextAgentDbContext, so each repository here only
 * has to name its entity type and key type.
 */
using System.Data.SqlClient;
using System.Linq.Expressions;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.Utility.Datalayer;

namespace TORBETOR.CNext.Agent.DataLayerEF
{
	public class BaseRepository<TEntity, TKey> : TORBETOR.Utility.Datalayer.BaseRepository<CNextAgentDbContext, TEntity, TKey>
        where TEntity : class
	{
        public BaseRepository(CNextAgentDbContext context) : base(context)
		{
		}
	}
}
