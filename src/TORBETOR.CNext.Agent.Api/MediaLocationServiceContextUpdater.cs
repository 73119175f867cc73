/*
 * Sends the active venue's account id to the media location service once, and records success on
 * the context manager so later calls return early. A unit of work is opened only to read the
 * active venue. A failed service call is logged as a warning rather than thrown, which leaves the
 * flag unset so the next call tries again.
 */
namespace TORBETOR.CNext.Agent.Api
{
    using TORBETOR.CNext.Agent.DataLayer;
    using TORBETOR.CNext.Agent.Api.Venue;
    using TORBETOR.Common.MediaLocationService.Client;
    using Logging;

    public class MediaLocationServiceContextUpdater : IMediaLocationServiceContextUpdater
    {
        private readonly IMediaLocationServiceClient _mediaLocationServiceClient;

        private readonly IUnitOfWorkFactory _unitOfWorkFactory;

        private readonly IMediaLocationServiceContextManager _mediaLocationServiceContextManager;

        private readonly ILogger _logger;

        public MediaLocationServiceContextUpdater(
            IMediaLocationServiceClient mediaLocationServiceClient,
            IUnitOfWorkFactory unitOfWorkFactory,
            IMediaLocationServiceContextManager mediaLocationServiceContextManager,
            ILoggerProvider loggerProvider)
        {
            _mediaLocationServiceClient = mediaLocationServiceClient;
            _unitOfWorkFactory = unitOfWorkFactory;
            _mediaLocationServiceContextManager = mediaLocationServiceContextManager;
            _logger = loggerProvider.GetLogger(typeof(MediaLocationServiceContextUpdater));
        }

        public void UpdateContext()
        {
            if (_mediaLocationServiceContextManager.IsSet)
            {
                return;
            }

            using (var unitOfWork = _unitOfWorkFactory.CreateUnitOfWork())
            {
                var venue = VenuesHelper.CheckActiveVenueExists(unitOfWork);

                // A venue without an account sends an empty string as the account.
                var account = string.Empty;

                if (venue.Account != null)
                {
                    account = venue.Account.Id;
                }

                try
                {
                    _mediaLocationServiceClient.UpdateContext(new ContextRequest { Account = account });

                    // The flag is set only after the call returns, so a failed call is retried on
                    // the next UpdateContext.
                    _mediaLocationServiceContextManager.IsSet = true;
                }
                catch (System.Exception e)
                {
                    // Any exception is swallowed here, and only its message is logged.
                    _logger.Warn("UpdateContext failed, MLS was not up and running: " + e.Message);
                }
            }
        }
    }
}
