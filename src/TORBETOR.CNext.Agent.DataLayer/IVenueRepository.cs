/*
 * Declares an int-keyed venue repository that can fetch and disable the active venue.
 */
namespace TORBETOR.CNext.Agent.DataLayer
{
    using TORBETOR.CNext.Agent.Domain;
    using TORBETOR.Utility.Datalayer;

    public interface IVenueRepository : IBaseRepository<Venue, int>
    {
        void DisableActiveVenue();
        Venue GetActiveVenue();
    }
}
