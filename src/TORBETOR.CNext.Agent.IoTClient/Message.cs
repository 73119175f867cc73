using System;
using System.Runtime.Serialization;

namespace TORBETOR.CNext.Agent.IoTClient
{
    /// <summary>
    /// Base of every message exchanged with the cloud: its type and id.
    /// </summary>
    [DataContract]
    public class Message
    {
        [DataMember(Name = "@type")]
        public string Type { get; set; }

        [DataMember(Name = "@id")]
        public Guid Id { get; set; }

        /// <summary>
        /// The form that may be logged: a copy without secrets. Messages that carry none return
        /// themselves.
        /// </summary>
        public virtual Message ClearSensitiveData()
        {
            return this;
        }

        protected bool Equals(Message other)
        {
            return string.Equals(Type, other.Type) && Id.Equals(other.Id);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Message)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((Type != null ? Type.GetHashCode() : 0) * 397) ^ Id.GetHashCode();
            }
        }
    }
}
