/*
 * Link sender: it sends link or unlink requests for a user, and LinkAccount is the callback
 * LinkMessageReceiver uses to deliver a parsed link reply.
 */
using TORBETOR.CNext.Agent.BusMessage.Model;
using TORBETOR.CNext.Agent.Domain;

namespace TORBETOR.CNext.Agent.BusMessage.Interfaces
{
    public interface ILinkMessageSender : IMessageSender
    {
        Account SendLinkMessageRequestAndReceiveResponse(User user, string accountId);
        void SendUnlinkMessageRequestAndReceiveResponse(User user);
        void LinkAccount(LinkMessageResponse linkMessageResponse);
    }
}
