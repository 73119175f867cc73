/*
 * Assembles the heartbeat request that reports this agent's identity and state. Serial number,
 * hardware id, host name, release version and license end date come from local sources. Venue and
 * linked-account details come from the active venue in the data layer. HeartbeatMessageProcessor
 * calls BuildHeartbeatMessageRequest once per heartbeat and hands the result to a sender.
 */
namespace TORBETOR.CNext.Agent
{
    using System;
    using BusMessage.Model;
    using DataLayer;
    using Domain;
    using TORBETOR.Logging;
    using TORBETOR.Utility;

    public class HeartbeatMessageBuilder : IHeartbeatMessageBuilder
    {
        private readonly IUnitOfWorkFactory _unitOfWorkFactory;
        private readonly ILogger _log;

        public HeartbeatMessageBuilder(
            IUnitOfWorkFactory unitOfWorkFactory,
            ILoggerProvider loggerProvider)
        {
            _unitOfWorkFactory = unitOfWorkFactory;
            _log = loggerProvider.GetLogger(typeof(HeartbeatMessageBuilder));
        }

        public HeartbeatMessageRequest BuildHeartbeatMessageRequest()
        {
            HeartbeatMessageRequest hbr = new HeartbeatMessageRequest();

            TorbetorSerialNumber torbetorSerialNumber = new TorbetorSerialNumber();
            hbr.TorbetorSerialNumber = torbetorSerialNumber.Get();

            hbr.HardwareId = HardwareUuid.GetHardwareUuid();
            hbr.AgentHostname = Environment.MachineName;
            hbr.Version = Release.GetCurrent().Version.ToString();

            // A license with no end date leaves EndDateValidity at its default value rather than
            // failing.
            DateTime? endDate = Utility.Licensing.XSecureLicenseValidation.GetLicense().EndDate;
            if (endDate != null)
            {
                hbr.EndDateValidity = endDate.Value;
            }

            Venue activeVenue;

            // The unit of work is created and disposed around this single lookup, so no data-layer
            // scope stays open while the request is filled.
            using (IUnitOfWork uow = _unitOfWorkFactory.CreateUnitOfWork())
            {
                activeVenue = uow.VenueRepository.GetActiveVenue();
            }

            // Without an active venue, the request goes out with only the machine and license
            // fields set, and the venue and account fields stay unset.
            if (activeVenue != null)
            {
                _log.Debug("Active venue found");

                hbr.VenueDescription = activeVenue.Description;
                hbr.VenueName = activeVenue.Name;

                hbr.VenueLocation = new LocationRequest()
                {
                    Coordinates = activeVenue.Coordinates,
                    Name = activeVenue.Location
                };

                // A venue with no account yields a request that has venue fields but no
                // LinkedAccount.
                if (activeVenue.Account != null)
                {
                    hbr.LinkedAccount = new AccountResponse
                    {
                        AccountId = activeVenue.Account.Id,
                        DisplayName = activeVenue.Account.DisplayName,
                        EndDateValidity = activeVenue.Account.EndDateValidity,
                        IsProperlyLicensed = activeVenue.Account.IsProperlyLicensed
                    };
                }
            }
            else
            {
                _log.Debug("Active venue is null");
            }

            return hbr;
        }
    }
}
