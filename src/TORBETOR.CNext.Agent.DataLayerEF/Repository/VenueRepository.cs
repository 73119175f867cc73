/*
 * Finds the venue flagged Active, loads its Account with it, and can clear that flag.
 */
using System.Data.Entity;
using System.Linq;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.Domain;

namespace TORBETOR.CNext.Agent.DataLayerEF.Repository
{
	public class VenueRepository : BaseRepository<Venue, int>, IVenueRepository
    {
        public VenueRepository(CNextAgentDbContext context)
            : base(context)
        {
        }

        public Venue GetActiveVenue()
        {
            // Include loads Account in the same query; FirstOrDefault returns null when no venue
            // is active and one of them when several are.
            return Get(v => v.Active).Include(a => a.Account).FirstOrDefault();
        }

        public void DisableActiveVenue()
        {
            var venue = GetActiveVenue();
            // Only the tracked entity's flag changes; the change is written when the unit of work
            // commits.
            if (venue != null)
                venue.Active = false;
        }
    }
}
