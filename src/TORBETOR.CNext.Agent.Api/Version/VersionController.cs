/*
 * Returns the current release's version, date and product name as a HAL JSON resource whose self
 * link is version, under API versions 0 and 1. Get copies the fields from Release.GetCurrent and
 * turns the version into a string.
 */
namespace TORBETOR.CNext.Agent.Api.Version
{
    using System.Runtime.Serialization;
    using System.Web.Http;
    using Microsoft.Web.Http;
    using Utility;
    using Utility.Web.Model.Hateoas;

    [DataContract]
    [HalJsonType(Type = "Version")]
    [HalJsonLink(Name = "self", Link = "version")]
    public class VersionResponse : HalJsonModel
    {
        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public System.DateTimeOffset Date { get; set; }

        [DataMember]
        public string ProductName { get; set; }
    }

    [ApiVersion("0")]
    [ApiVersion("1")]
    [RoutePrefix("version")]
    public class VersionController : ApiController
    {
        [Route]
        public VersionResponse Get()
        {
            var release = Release.GetCurrent();

            return new VersionResponse
            {
                Date = release.Date,
                Version = release.Version.ToString(),
                ProductName = release.ProductName
            };
        }
    }
}
