/*
 * Accepts job monitoring messages over HTTP and validates each one. It maps the message to a
 * domain Message, gives it Id and ParentId values derived from MD5 hashes of request fields and
 * the active venue's account id, and builds its hop records. It stores the message in a single
 * unit of work, then tells the shared message manager that a message is waiting to be sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Web.Http;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.Domain;
using TORBETOR.Utility.Web.Model;
using Microsoft.Web.Http;
using Message = TORBETOR.CNext.Agent.Domain.Message;

namespace TORBETOR.CNext.Agent.Proxy.Monitoring.v0
{
    /// <summary>
    /// The job monitoring api controller
    /// </summary>
    [ApiVersion("0")]
    [RoutePrefix("monitoring")]
    public class MonitoringController : ApiController
    {
        private readonly IUnitOfWorkFactory _unitOfWorkFactory;
        private readonly IMessageManager<Message> _messageManager;

        /// <summary>
        /// Initializes a new instance of <see cref="MonitoringController" />.
        /// </summary>
        /// <param name="unitOfWorkFactory">unitOfworkfactory</param>
        /// <param name="messageManager">message manager</param>
        public MonitoringController(IUnitOfWorkFactory unitOfWorkFactory, IMessageManager<Message> messageManager)
        {
            _unitOfWorkFactory = unitOfWorkFactory;
            _messageManager = messageManager;
        }

        /// <summary>
        /// Recieve a job monitoring message
        /// </summary>
        /// <param name="jobMonitoringMessageRequest">job monitoring message request</param>
        /// <returns>A message that relates to a job occuring on one of our client systems</returns>
        [Route("jobs")]
        public HttpResponseMessage Post(JobMonitoringMessageRequest jobMonitoringMessageRequest)
        {
            // Captured before any validation or database work, so the default hop built later
            // records when the request arrived rather than when processing finished.
            var requestReceivedTime = DateTimeOffset.Now;

            var validator = new JobMonitoringMessageRequestValidator();
            validator.Validate(jobMonitoringMessageRequest).EnsureIsValid();

            var domainMessage = AutoMapper.Mapper.Map<JobMonitoringMessageRequest, Message>(jobMonitoringMessageRequest);

            using (IUnitOfWork uow = _unitOfWorkFactory.CreateUnitOfWork())
            {
                // The account id feeds both generated ids, so a missing venue or account is
                // rejected here, before anything is stored.
                var site = uow.VenueRepository.GetActiveVenue();
                if (site == null)
                {
                    throw new ControllerException(new Error(ErrorCode.linked_resource_not_found, Properties.Resources.NoActiveVenue, null));
                }

                if (site.Account == null)
                {
                    throw new ControllerException(new Error(ErrorCode.internal_server_error, string.Format(
                            Properties.Resources.NoAccountToPostJob,
                            site.Name), null));
                }

                // Deterministic: the same job id, correlation key, job type, client application,
                // hostname and account always give the same Id, so a repeated report maps to the
                // same identifier.
                domainMessage.Id = GenerateId(jobMonitoringMessageRequest, site.Account.Id);
                // Messages that share a correlation key from the same application, host and
                // account get the same ParentId, which groups related jobs.
                domainMessage.ParentId = GenerateParentId(jobMonitoringMessageRequest, site.Account.Id);

                // Client-side hop details from the request are applied first, then the hops for
                // this site and the arrival time.
                domainMessage.Hops = HopHelper.BuildV0Hops(domainMessage.Hops,
                    jobMonitoringMessageRequest.ClientApplication,
                    jobMonitoringMessageRequest.ClientApplicationVersion,
                    jobMonitoringMessageRequest.ClientHostname,
                    jobMonitoringMessageRequest.CreationTimestamp);

                domainMessage.Hops = HopHelper.BuildDefaultHops(domainMessage.Hops, site, requestReceivedTime);
                domainMessage.AccountId = site.Account.Id;

                uow.MessageRepository.Add(domainMessage);
                uow.Commit();
                // Set only after Commit returns, so the manager is never signalled about a message
                // that failed to save.
                _messageManager.HasMessageToSend = true;
            }

            // Replies 201 Created with the stored message, including its generated ids.
            return Request.CreateResponse(HttpStatusCode.Created, AutoMapper.Mapper.Map<Message, JobMonitoringMessageResponse>(domainMessage));
        }

        private static Guid GenerateId(JobMonitoringMessageRequest jobMonitoringMessageRequest, string accountId)
        {
            var concatenationComponents = new List<string>
            {
                jobMonitoringMessageRequest.JobId,
                jobMonitoringMessageRequest.CorrelationKey ?? string.Empty,
                jobMonitoringMessageRequest.JobType,
                jobMonitoringMessageRequest.ClientApplication,
                jobMonitoringMessageRequest.ClientHostname,
                accountId
            };

            // Each component is hashed to a fixed-length Guid string before joining, so ("ab","c")
            // and ("a","bc") produce different inputs; six components give six 36-character
            // strings joined by five underscores, which are then hashed again.
            var concatenatedComponentHashes =
                concatenationComponents.Select(i => Hash(i).ToString()).Aggregate((i, j) => string.Join("_", i, j));

            return Hash(concatenatedComponentHashes);
        }

        private static Guid? GenerateParentId(JobMonitoringMessageRequest jobMonitoringMessageRequest, string accountId)
        {
            // A null or empty correlation key means the job has no parent, so ParentId stays null.
            if (string.IsNullOrEmpty(jobMonitoringMessageRequest.CorrelationKey))
            {
                return null;
            }

            var concatenationComponents = new List<string>
            {
                jobMonitoringMessageRequest.CorrelationKey,
                jobMonitoringMessageRequest.ClientApplication,
                jobMonitoringMessageRequest.ClientHostname,
                accountId
            };

            var concatenatedComponentHashes =
                concatenationComponents.Select(i => Hash(i).ToString()).Aggregate((i, j) => string.Join("_", i, j));

            return Hash(concatenatedComponentHashes);
        }

        private static Guid Hash(string value)
        {
            using (var hasher = MD5.Create())
            {
                // An MD5 digest is exactly 16 bytes, the length the Guid byte-array constructor
                // requires, so equal input strings always yield equal Guids.
                return new Guid(hasher.ComputeHash(Encoding.UTF8.GetBytes(value)));
            }
        }
    }
}
