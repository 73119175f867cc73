/*
 * Request for locations that adds no members to the base message.
 */
using System.Runtime.Serialization;

namespace TORBETOR.CNext.Agent.BusMessage.Model
{
    [DataContract]
    public class LocationsMessageRequest : TORBETOR.CNext.Agent.IoTClient.Message
    {
    }
}
