/*
 * Maps the JSON "datetime" field to DateTime through Newtonsoft.Json.
 */
using System;
using Newtonsoft.Json;

namespace TORBETOR.Utility
{
    public class WorldTimeApi
    {
        [JsonProperty(PropertyName = "datetime")]
        public DateTime DateTime { get; set; }
    }
}
