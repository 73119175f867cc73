/*
 * Declares the account sender: one call sends a request for a user and returns that user's
 * accounts, and AddAccount is the callback AccountMessageReceiver uses to deliver the parsed
 * reply.
 */
using System.Collections.Generic;
using TORBETOR.CNext.Agent.BusMessage.Model;
using TORBETOR.CNext.Agent.Domain;

namespace TORBETOR.CNext.Agent.BusMessage.Interfaces
{
    public interface IAccountMessageSender : IMessageSender
    {
        List<Account> SendAccountMessageRequestAndReceiveAccounts(User user);
        void AddAccount(AccountsMessageResponse accountsMessage);
    }
}
