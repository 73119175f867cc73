/*
 * Serves version 1 of the job-monitoring POST on the "jobs" route. A MessageRequest is validated,
 * its first hop's name is copied into that hop's details, and it is mapped to a Message. In one
 * unit of work the message gets the active venue's account and hops rebuilt by
 * HopHelper.BuildDefaultHops, then it is added and committed, and the message manager is flagged
 * that something waits to be sent. The client gets 201 Created with the message mapped to a
 * JobMonitoringMessageResponse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using AutoMapper;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.Domain;
using TORBETOR.Utility.Validation;
using TORBETOR.Utility.Web.Model;
using Microsoft.Web.Http;

namespace TORBETOR.CNext.Agent.Proxy.Monitoring.v1
{
    [ApiVersion("1")]
    public class MonitoringController : ApiController
    {
        private readonly IUnitOfWorkFactory _unitOfWorkFactory;
        private readonly IMessageManager<Message> _messageManager;
        private readonly IValidator<MessageRequest> _jobMonitoringRequestValidator;

        public MonitoringController(IUnitOfWorkFactory unitOfWorkFactory, 
            IMessageManager<Message> messageManager, 
            IValidator<MessageRequest> jobMonitoringRequestValidator)
        {
            _unitOfWorkFactory = unitOfWorkFactory;
            _messageManager = messageManager;
            _jobMonitoringRequestValidator = jobMonitoringRequestValidator;
        }

        [Route("jobs")]
        public HttpResponseMessage Post(MessageRequest messageRequest)
        {
            // Taken before validation and storage, so the time handed to BuildDefaultHops is when
            // the request arrived, not when it was saved.
            var requestReceivedTime = DateTimeOffset.Now;
            _jobMonitoringRequestValidator.Validate(messageRequest).EnsureIsValid();

            // Runs before mapping so the mapped Message already carries the name in its first
            // hop's details.
            FillHops0NameIfNeeded(messageRequest.Hops);

            var message = Mapper.Map<MessageRequest, Message>(messageRequest);

            using (var unitOfWork = _unitOfWorkFactory.CreateUnitOfWork())
            {
                var activeVenue = unitOfWork.VenueRepository.GetActiveVenue();
                // Both guards fail with ControllerException: no active venue is
                // linked_resource_not_found, and a venue without an account is
                // internal_server_error with the venue's name in the message.
                if (activeVenue == null)
                {
                    throw new ControllerException(new Error(ErrorCode.linked_resource_not_found, Properties.Resources.NoActiveVenue));
                }

                if (activeVenue.Account == null)
                {
                    throw new ControllerException(new Error(ErrorCode.internal_server_error, string.Format(Properties.Resources.NoAccountToPostJob, activeVenue.Name)));
                }

                message.Hops = HopHelper.BuildDefaultHops(message.Hops, activeVenue, requestReceivedTime);
                // The account comes from the venue, replacing whatever the mapping produced.
                message.Account = activeVenue.Account;

                unitOfWork.MessageRepository.Add(message);
                unitOfWork.Commit();

                // Set only after Commit returns, so a throwing commit leaves the flag untouched.
                _messageManager.HasMessageToSend = true;
            }

            return Request.CreateResponse(
                    HttpStatusCode.Created,
                    Mapper.Map<Message, JobMonitoringMessageResponse>(message)
                );
        }

        /// <summary>
        /// Copies the first hop's Name into its Details under "name" unless that key is already
        /// present, so an explicit value is never overwritten. A null or empty sequence is a no-op.
        /// The first hop's Details must not be null.
        /// </summary>
        public static void FillHops0NameIfNeeded(IEnumerable<HopRequest> hopRequests)
        {
            var hop0Request = hopRequests?.FirstOrDefault();

            if (hop0Request != null)
            {
                if (!hop0Request.Details.ContainsKey("name"))
                {
                    hop0Request.Details.Add("name", hop0Request.Name);
                }
            }
        }

    }
}
