namespace TORBETOR.CNext.Agent.Api.Venue
{
    using DataLayer;
    using Properties;
    using Utility.Web.Model;

    public static class VenuesHelper
    {
        /// <summary>
        /// Returns the active venue, or throws ActiveVenueNotFound when no venue is active.
        /// </summary>
        public static Domain.Venue CheckActiveVenueExists(IUnitOfWork unitOfWork)
        {
            var venue = unitOfWork.VenueRepository.GetActiveVenue();
            if (venue == null)
            {
                throw new ControllerException(new Error(AgentApiErrorCode.ActiveVenueNotFound, Resources.NoActiveVenue));
            }

            return venue;
        }
    }
}
