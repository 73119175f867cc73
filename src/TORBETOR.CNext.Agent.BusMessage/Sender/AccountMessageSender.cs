/*
 * Requests a user's cloud accounts and blocks until the reply arrives or the base timeout expires.
 * SendAccountMessageRequestAndReceiveAccounts publishes the request and waits on the inherited
 * handle. AddAccount is called with the reply: it fills Accounts and signals, or on a null reply
 * records an error through NotifyError. The waiting call then returns Accounts or throws
 * ControllerException carrying the stored error.
 */
using System.Collections.Generic;
using System.Linq;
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
    public class AccountMessageSender : MessageSenderBase, IAccountMessageSender
    {
        private readonly IIotClient _client;
        private readonly ILogger _log;
        private readonly string _topic;
        /// <summary>
        /// Filled by AddAccount and read after the wait returns; AddRange appends, so the list
        /// holds every account added to this instance.
        /// </summary>
        public readonly List<Account> Accounts = new List<Account>();

        public AccountMessageSender(IIotClient client, ILoggerProvider loggerProvider, IParameters parameters) :
            base(parameters)
        {
            _log = loggerProvider.GetLogger(typeof(AccountMessageSender));
            _client = client;
            _topic = TopicBaseDevice + "accounts/get";
        }

        public List<Account> SendAccountMessageRequestAndReceiveAccounts(User user)
        {
            // Id is this sender's Guid, the same key under which the factory registers it.
            var accountRequest = new AccountMessageRequest
            {
                Id = Id,
                Password = user.Password,
                Username = user.Username,
                Type = "accountRequest"
            };
            _client.SendMessage(accountRequest, _topic);

            // When the wait times out, request_timeout is stored as Error, so the check below
            // throws.
            if (!WaitHandle.WaitOne(Timeout))
            {
                Error = new Error(ErrorCode.request_timeout, Resources.ServerTimedOut);
            }


            if (Error == null)
            {
                return Accounts;
            }
            _log.Error("Error : " + Error.Description);
            throw new ControllerException(Error);
        }

        public void AddAccount(AccountsMessageResponse accounts)
        {
            if (accounts == null)
            {
                NotifyError(ErrorCode.linked_resource_not_found, Resources.NoAccountsFound);
                return;
            }

            // A missing IsProperlyLicensed value in the reply reads as false.
            Accounts.AddRange(accounts.Accounts.Select(account => new Account
            {
                Id = account.AccountId,
                DisplayName = account.DisplayName,
                EndDateValidity = account.EndDateValidity,
                IsProperlyLicensed =
                    account.IsProperlyLicensed
            }));

            // The handle is set only after AddRange, so the list is complete before the waiting
            // thread reads it.
            WaitHandle.Set();
        }
    }
}
