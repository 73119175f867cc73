// Stand-in for the TORBETOR.Utility.Web library (not to be had here): HAL responses whose type
// and links come from their class attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace TORBETOR.Utility.Web.Model.Hateoas
{
    [AttributeUsage(AttributeTargets.Class)]
    public class HalJsonTypeAttribute : Attribute
    {
        public string Type { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class HalJsonLinkAttribute : Attribute
    {
        public string Name { get; set; }
        public string Link { get; set; }
    }

    public class HalLink
    {
        [JsonProperty("href")]
        public string Href { get; set; }
    }

    /// <summary>
    /// Adds "_type" from HalJsonType and "_links" (name to href) from the HalJsonLink attributes.
    /// </summary>
    [DataContract]
    public abstract class HalJsonModel
    {
        [DataMember(Name = "_type")]
        [JsonProperty("_type", Order = -2)]
        public string HalType => GetType().GetCustomAttribute<HalJsonTypeAttribute>()?.Type;

        [DataMember(Name = "_links")]
        [JsonProperty("_links", Order = -1)]
        public Dictionary<string, HalLink> Links =>
            GetType().GetCustomAttributes<HalJsonLinkAttribute>().ToDictionary(l => l.Name, l => new HalLink { Href = l.Link });
    }
}
