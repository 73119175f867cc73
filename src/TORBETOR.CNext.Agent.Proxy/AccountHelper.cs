/*
 * Looks up the account linked to the active venue, using a short-lived unit of work that is
 * disposed before returning; returns null when no venue is active.
 */
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.Domain;

namespace TORBETOR.CNext.Agent.Proxy
{
    public class AccountHelper : IAccountHelper
    {
        private readonly IUnitOfWorkFactory _unitOfWorkFactory;

        public AccountHelper(IUnitOfWorkFactory unitOfWorkFactory)
        {
            _unitOfWorkFactory = unitOfWorkFactory;
        }

        public Account GetLinkedAccount()
        {
            using (var unitOfWork = _unitOfWorkFactory.CreateUnitOfWork())
            {
                return unitOfWork.VenueRepository.GetActiveVenue()?.Account;
            }
        }
    }
}
