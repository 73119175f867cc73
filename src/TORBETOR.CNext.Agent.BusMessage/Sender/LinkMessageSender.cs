/*
 * Sends link and unlink requests for a user and blocks the calling thread until a reply handler
 * signals the shared WaitHandle or Timeout passes. LinkAccount runs on the reply side: it stores
 * the returned account and sets the handle, or reports an error through NotifyError. After the
 * wait, each sender checks Error: null means success, otherwise the error is logged and thrown as
 * ControllerException. Requests carry the base Id and the user's credentials.
 */
using System;
using TORBETOR.CNext.Agent.BusMessage.Interfaces;
using TORBETOR.CNext.Agent.BusMessage.Model;
using TORBETOR.CNext.Agent.BusMessage.Properties;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.Domain;
using TORBETOR.CNext.Agent.IoTClient;
using TORBETOR.Logging;
using TORBETOR.Utility.Web.Model;

namespace TORBETOR.CNext.Agent.BusMessage.Sender
{
    /// <summary>
    /// Link and unlink both use the accounts/link topic and block until a reply arrives.
    /// </summary>
    public class LinkMessageSender : MessageSenderBase, ILinkMessageSender
    {
        private readonly IIotClient _client;

        /// <summary>
        /// Written by LinkAccount and read after the wait; it keeps its value until the next
        /// successful reply overwrites it.
        /// </summary>
        private Account _linkedAccount;
        private readonly string _topic;
        private readonly ILogger _log;

        public LinkMessageSender(IIotClient client, ILoggerProvider loggerProvider, IParameters parameters) : base(parameters)
        {
            _log = loggerProvider.GetLogger(typeof(LinkMessageSender));
            _client = client;
            _topic = TopicBaseDevice + "accounts/link";
        }

        /// <summary>
        /// A reply with no account is turned into a not-found error. A null reply throws.
        /// </summary>
        public void LinkAccount(LinkMessageResponse linkMessageResponse)
        {
            if (linkMessageResponse.Account == null)
            {
                NotifyError(ErrorCode.linked_resource_not_found, Resources.AccountNotFoundDuringLinkRequest);
                return;
            }

            var account = linkMessageResponse.Account;

            // The reply's account fields are copied into a domain Account before the waiting
            // sender is released, so it never sees a half-built value.
            _linkedAccount = new Account
            {
                Id = account.AccountId,
                DisplayName = account.DisplayName,
                EndDateValidity = account.EndDateValidity,
                IsProperlyLicensed = account.IsProperlyLicensed
            };

            // Releases the thread blocked in SendLinkMessageRequestAndReceiveResponse.
            WaitHandle.Set();
        }

        /// <summary>
        /// Returns the account from the reply, or throws on error or timeout.
        /// </summary>
        public Account SendLinkMessageRequestAndReceiveResponse(User user, string accountId)
        {
            var linkRequest = new LinkMessageRequest
            {
                AccountId = accountId, 
                Id = Id,
                Password = user.Password,
                Username = user.Username,
                Type = "linkRequest"
            };
            _client.SendMessage(linkRequest, _topic);

            // The reply handler must signal within Timeout; if it doesn't, a request_timeout error
            // is recorded and thrown below.
            if (!WaitHandle.WaitOne(Timeout))
            {
                Error = new Error(ErrorCode.request_timeout, Resources.ServerTimedOut);
            }

            if (Error == null)
            {
                // The account stored by LinkAccount for this reply.
                return _linkedAccount;
            }
            _log.Error(Error.Description);
            throw new ControllerException(Error);
        }

        /// <summary>
        /// Completes when the reply handler calls NotifySuccess or NotifyError.
        /// </summary>
        public void SendUnlinkMessageRequestAndReceiveResponse(User user)
        {
            var unlinkRequest = new UnlinkMessageRequest
            {
                Id = Id,
                Password = user.Password,
                Username = user.Username,
                Type = "unlinkRequest"
            };
            // Same topic and wait handle as a link request; there is no result, so only Error
            // decides between returning and throwing.
            _client.SendMessage(unlinkRequest, _topic);

            if (!WaitHandle.WaitOne(Timeout))
            {
                Error = new Error(ErrorCode.request_timeout, Resources.ServerTimedOut);
            }

            if (Error == null)
            {
                return;
            }
            _log.Error(Error.Description);
            throw new ControllerException(Error);
        }
    }
}
