/*
 * Heartbeat payload that describes the agent host, its hardware, the venue, the linked account and
 * the venue location. Value equality and the hash cover the base message plus seven members, and
 * leave out EndDateValidity and Version. Two heartbeats that differ only in those two members
 * therefore compare equal.
 */
using System;
using System.Runtime.Serialization;

namespace TORBETOR.CNext.Agent.BusMessage.Model
{
    [DataContract]
    public class HeartbeatMessageRequest : TORBETOR.CNext.Agent.IoTClient.Message
    {
        [DataMember]
        public string AgentHostname { get; set; }
        [DataMember]
        public string HardwareId { get; set; }
        [DataMember]
        public uint? TorbetorSerialNumber { get; set; }
        [DataMember]
        public string VenueName { get; set; }
        [DataMember]
        public string VenueDescription { get; set; }
        [DataMember]
        public AccountResponse LinkedAccount { get; set; }
        [DataMember]
        public LocationRequest VenueLocation { get; set; }
        [DataMember]
        public DateTimeOffset EndDateValidity { get; set; }
        [DataMember]
        public string Version { get; set; }

        protected bool Equals(HeartbeatMessageRequest other)
        {
            // LinkedAccount compares by AccountResponse value equality. LocationRequest does not
            // override Equals, so VenueLocation compares by reference. The static Equals treats
            // two nulls as equal.
            return base.Equals(other) && string.Equals(AgentHostname, other.AgentHostname) && string.Equals(HardwareId, other.HardwareId) && Nullable.Equals(TorbetorSerialNumber, other.TorbetorSerialNumber) && string.Equals(VenueName, other.VenueName) && string.Equals(VenueDescription, other.VenueDescription) && Equals(LinkedAccount, other.LinkedAccount) && Equals(VenueLocation, other.VenueLocation);
        }

        public override bool Equals(object obj)
        {
            // The is-pattern accepts derived instances, unlike the exact GetType check that the
            // other models use.
            return ReferenceEquals(this, obj) || obj != null && obj is HeartbeatMessageRequest heartbeatMessageRequest && Equals(heartbeatMessageRequest);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ (AgentHostname != null ? AgentHostname.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (HardwareId != null ? HardwareId.GetHashCode() : 0);
                // A nullable with no value hashes to 0, the same as the null strings around it.
                hashCode = (hashCode * 397) ^ TorbetorSerialNumber.GetHashCode();
                hashCode = (hashCode * 397) ^ (VenueName != null ? VenueName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (VenueDescription != null ? VenueDescription.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (LinkedAccount != null ? LinkedAccount.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (VenueLocation != null ? VenueLocation.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
