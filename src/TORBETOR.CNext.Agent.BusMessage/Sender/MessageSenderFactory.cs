/*
 * Builds message senders through the dependency resolver and keeps each one in a dictionary keyed
 * by its Id until it is looked up. The named Build methods resolve IMessageSender under a fixed
 * key and cast it to the specific interface; the monitoring one resolves by generic type. Find
 * hands a sender back once and removes it, so each registered Id can be claimed a single time.
 */
using System;
using System.Collections.Generic;
using TORBETOR.CNext.Agent.BusMessage.Interfaces;
using TORBETOR.Utility;

namespace TORBETOR.CNext.Agent.BusMessage.Sender
{
    public class MessageSenderFactory : IMessageSenderFactory
    {
        public MessageSenderFactory()
        {
            // Within this class, entries are removed only by Find.
            MessageSenders = new Dictionary<Guid, IMessageSender>();
        }

        public Dictionary<Guid, IMessageSender> MessageSenders { get; }

        public IAccountMessageSender BuildAccountMessageSender()
        {
            // The cast throws InvalidCastException if the resolver returns a sender that is not an
            // IAccountMessageSender.
            var accountMessageSender = (IAccountMessageSender)DependencyResolver.Resolve<IMessageSender>("account");
            // Dictionary.Add throws ArgumentException if the resolver returns an instance that is
            // already registered, because an instance's Id never changes.
            MessageSenders.Add(accountMessageSender.Id, accountMessageSender);
            return accountMessageSender;
        }

        public ILinkMessageSender BuildLinkMessageSender()
        {
            var linkMessageSender = (ILinkMessageSender)DependencyResolver.Resolve<IMessageSender>("link");
            MessageSenders.Add(linkMessageSender.Id, linkMessageSender);
            return linkMessageSender;
        }

        public IMonitoringMessageSender<T> BuildMonitoringMessageSender<T>()
        {
            var monitoringMessageSender = DependencyResolver.Resolve<IMonitoringMessageSender<T>>();
            MessageSenders.Add(monitoringMessageSender.Id, monitoringMessageSender);
            return monitoringMessageSender;
        }

        public IHeartbeatMessageSender BuildHeartbeatMessageSender()
        {
            var heartbeatMessageSender = (IHeartbeatMessageSender)DependencyResolver.Resolve<IMessageSender>("heartbeat");
            MessageSenders.Add(heartbeatMessageSender.Id, heartbeatMessageSender);
            return heartbeatMessageSender;
        }

        public ILocationsMessageSender BuildLocationsMessageSender()
        {
            var locationMessageSender = (ILocationsMessageSender)DependencyResolver.Resolve<IMessageSender>("locations");
            MessageSenders.Add(locationMessageSender.Id, locationMessageSender);
            return locationMessageSender;
        }

        public IMessageSender Find(Guid? requestId)
        {
            // With no request id there is no sender to look up, so null is returned.
            if (requestId == null)
            {
                return null;
            }

            if (!MessageSenders.TryGetValue(requestId.Value, out var messageSender))
            {
                throw new Exception($"Unable to find message processor with Guid {requestId}");
            }

            // The entry is removed on lookup, so a second Find with the same Guid throws.
            MessageSenders.Remove(requestId.Value);
            return messageSender;
        }
    }
}
