/*
 * Repository for Account entities keyed by string; it offers only the inherited generic operations
 * on the shared context.
 */
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.Domain;

namespace TORBETOR.CNext.Agent.DataLayerEF.Repository
{
	public class AccountRepository : BaseRepository<Account, string>, IAccountRepository
    {
        public AccountRepository(CNextAgentDbContext context)
            : base(context)
        {
        }
    }
}
