/*
 * Serves GET /venue under API version 0, returning the active venue mapped to a HAL JSON response.
 */
using System.Net.Http;
using System.Runtime.Serialization;
using System.Web.Http;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.Domain;
using TORBETOR.Utility.Web.Model;
using TORBETOR.Utility.Web.Model.Hateoas;
using Microsoft.Web.Http;
using AutoMapper;
using Account = TORBETOR.CNext.Agent.Domain.Account;
using Resources = TORBETOR.CNext.Agent.Proxy.Properties.Resources;

namespace TORBETOR.CNext.Agent.Proxy.Venue
{
    [ApiVersion("0")]
    [RoutePrefix("venue")]
    public class VenueController : ApiController
    {
        private readonly IUnitOfWorkFactory _unitOfWorkFactory;

        public VenueController(IUnitOfWorkFactory unitOfWorkFactory)
        {
            _unitOfWorkFactory = unitOfWorkFactory;
        }

        [Route("")]
        public VenueResponse Get()
        {
            using (var unitOfWork = _unitOfWorkFactory.CreateUnitOfWork())
            {
                var venue = unitOfWork.VenueRepository.GetActiveVenue();

                // With no active venue, the request fails with linked_resource_not_found instead
                // of returning an empty body.
                if (venue == null)
                {
                    throw new ControllerException(new Error(ErrorCode.linked_resource_not_found, Resources.NoActiveVenue));
                }

                // Relies on a Venue-to-VenueResponse map being registered with the static
                // AutoMapper Mapper. The mapping runs before the unit of work is disposed.
                return Mapper.Map<Domain.Venue, VenueResponse>(venue);
            }
        }
    }

    /// <summary>
    /// HAL JSON response model for a venue; it exposes the domain Account type directly as
    /// LinkedAccount.
    /// </summary>
    [DataContract]
    [HalJsonType(Type = "Venue")]
    [HalJsonLink(Name = "self", Link = "venue")]
    public class VenueResponse : HalJsonModel
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public int Bandwidth { get; set; }
        [DataMember]
        public string Location { get; set; }
        [DataMember]
        public string Coordinates { get; set; }
        [DataMember]
        public bool Active { get; set; }
        [DataMember]
        public Account LinkedAccount { get; set; }
        [DataMember]
        public bool NetworkCongestionProtection { get; set; }
    }
}
