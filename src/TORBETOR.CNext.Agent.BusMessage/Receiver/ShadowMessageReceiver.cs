/*
 * Applies a device shadow update to local data. The state is stored in the shadow container first,
 * and then the desired section drives any changes. If the desired linked account is null, the
 * active venue is unlinked in the database. If the linked account has a display name, that name is
 * copied onto the stored account. In both cases the container's linked account is then updated,
 * while a desired account with an empty name changes nothing further.
 */
using System.Linq;
using TORBETOR.CNext.Agent.BusMessage.Interfaces;
using TORBETOR.CNext.Agent.BusMessage.Shadow;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.Logging;

namespace TORBETOR.CNext.Agent.BusMessage.Receiver
{
    public class ShadowMessageReceiver : IShadowMessageReceiver
    {
        private readonly ILogger _log;
        private readonly IUnitOfWorkFactory _unitOfWorkFactory;
        private readonly IShadowContainer _shadowContainer;

        public ShadowMessageReceiver(ILoggerProvider loggerProvider, IUnitOfWorkFactory unitOfWorkFactory, IShadowContainer shadowContainer)
        {
            _log = loggerProvider.GetLogger(typeof(ShadowMessageReceiver));
            _unitOfWorkFactory = unitOfWorkFactory;
            _shadowContainer = shadowContainer;
        }

        public void Process(ShadowState shadowState)
        {
            // The state is stored before the null check, so even a null state, or one with no
            // desired section, replaces the container's state.
            _shadowContainer.SetShadowState(shadowState);

            if (shadowState?.Desired == null)
            {
                return;
            }

            if (shadowState.Desired.LinkedAccount == null)
            {
                UnlinkFromCloud();
                // This passes null, because the desired linked account is null in this branch.
                _shadowContainer.UpdateLinkedAccount(shadowState.Desired.LinkedAccount);
            }
            else if (!string.IsNullOrEmpty(shadowState.Desired.LinkedAccount.DisplayName))
            {
                UpdateDisplayName(shadowState.Desired.LinkedAccount);
                _shadowContainer.UpdateLinkedAccount(shadowState.Desired.LinkedAccount);
            }
        }

        private void UpdateDisplayName(ShadowCloudAccount cloudAccount)
        {
            using (var unitOfWork = _unitOfWorkFactory.CreateUnitOfWork())
            {
                var account = unitOfWork.AccountRepository.Get(cloudAccount.Id);

                // An account id that is not known locally is skipped, but the caller still updates
                // the container afterwards.
                if (account is null)
                {
                    return;
                }

                account.DisplayName = cloudAccount.DisplayName;

                unitOfWork.AccountRepository.Update(account);

                unitOfWork.Commit();
            }
        }

        private void UnlinkFromCloud()
        {
            using (var unitOfWork = _unitOfWorkFactory.CreateUnitOfWork())
            {
                var venue = unitOfWork.VenueRepository.GetActiveVenue();

                if (venue is null)
                {
                    this._log.Debug("No active venue, no account to unlink");
                    return;
                }

                // A venue that is already unlinked needs no write, so the unit of work is disposed
                // without a commit.
                if (string.IsNullOrEmpty(venue.AccountId))
                {
                    this._log.Debug("The active venue is not linked, do nothing");
                    return;
                }

                venue.AccountId = null;

                unitOfWork.VenueRepository.Update(venue);

                unitOfWork.Commit();

                _log.Info("Unlink from cloud successful");
            }
        }
    }
}
