using System.Runtime.Serialization;
using TORBETOR.Utility;
using TORBETOR.Utility.Web.Model.Hateoas;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TORBETOR.CNext.Agent.Api.Common.Status
{
    /// <summary>
    /// HAL response with a self link to "status".
    /// </summary>
    [DataContract]
    [HalJsonType(Type = "Status")]
    [HalJsonLink(Name = "self", Link = "status")]
    public class StatusResponse : HalJsonModel
    {
        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public bool IsConnectedToCloud { get; set; }

        /// <summary>
        /// Written as "Online" or "Offline".
        /// </summary>
        [DataMember]
        [JsonConverter(typeof(StringEnumConverter))]
        public InternetConnectionStatus InternetConnection { get; set; }

        /// <summary>
        /// Null when no time source answered.
        /// </summary>
        [DataMember]
        public bool? IsTimeSynchronized { get; set; }
    }
}
