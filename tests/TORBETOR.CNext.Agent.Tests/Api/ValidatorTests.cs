/*
 * Pins the number of errors that each request validator reports for valid and faulty inputs:
 * location requests, location imports, endpoint references and venue requests. Each assertion
 * counts ErrorMessages, so a change that reports one fault twice, or merges two faults into one,
 * breaks these tests.
 */
using System.Collections.Generic;
using TORBETOR.CNext.Agent.Api.Location;
using TORBETOR.CNext.Agent.Api.Venue;
using TORBETOR.CNext.Agent.Dto.Common;
using TORBETOR.Common.TransferService.Client;
using TORBETOR.Common.TransferService.Client.Location;
using TORBETOR.Utility.Validation;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.Api
{
    public class ValidatorTests
    {
        /// <summary>An id as the program makes them.</summary>
        private static readonly string Id = new FqnGenerator().GetEndpointFqn();

        private static int Errors(ValidationResult result) => result.ErrorMessages.Count;

        /// <summary>
        /// All endpoints share one protocol and the prefix /data. The defaults give a valid
        /// request, and each case changes one argument.
        /// </summary>
        private static LocationRequest<EndpointRequest> Location(string name = "Archive", Protocols protocol = Protocols.File, int endpoints = 1)
        {
            var request = new LocationRequest<EndpointRequest> { Name = name, Endpoints = new List<EndpointRequest>() };
            for (var i = 0; i < endpoints; i++)
            {
                request.Endpoints.Add(new EndpointRequest { Protocol = protocol, Prefix = "/data" });
            }

            return request;
        }

        [Fact]
        public void LocationRequest_NeedsANameAndEndpointsOfAKnownProtocol()
        {
            var validator = new LocationRequestValidator();

            Assert.Equal(0, Errors(validator.Validate(Location())));
            // A name made only of whitespace counts as one error.
            Assert.Equal(1, Errors(validator.Validate(Location(name: " "))));
            // A name of 257 characters is one error.
            Assert.Equal(1, Errors(validator.Validate(Location(name: new string('a', 257)))));
            // An enum value of zero is refused as an unknown protocol.
            Assert.Equal(1, Errors(validator.Validate(Location(protocol: 0))));
            // An empty endpoint list is one error.
            Assert.Equal(1, Errors(validator.Validate(Location(endpoints: 0))));
        }

        [Fact]
        public void ImportLocationRequests_NeedBase32Ids()
        {
            var validator = new ImportLocationRequestsValidator();
            ImportLocationRequest Import(string id, string endpointId) => new ImportLocationRequest
            {
                Id = id, Name = "a", Endpoints = new List<EndpointResponse> { new EndpointResponse { Id = endpointId, Protocol = Protocols.Sftp } }
            };

            // The upper-cased generated id still passes, so the id check does not depend on case.
            Assert.Equal(0, Errors(validator.Validate(new[] { Import(Id, Id.ToUpperInvariant()) })));
            // The errors of several requests add up into one result.
            Assert.Equal(2, Errors(validator.Validate(new[] { Import(Id, Id), Import("loc-1", null) })));
            // A null list gives one error, not an exception.
            Assert.Equal(1, Errors(validator.Validate(null)));
        }

        [Fact]
        public void EndpointReference_NeedsBase32LocationAndEndpointIds()
        {
            var validator = new EndpointReferenceValidator();

            Assert.Equal(0, Errors(validator.Validate(new EndpointReference { LocationId = Id, Id = Id })));
            // An endpoint id with a colon suffix is rejected.
            Assert.Equal(1, Errors(validator.Validate(new EndpointReference { LocationId = Id, Id = Id + ":e" })));
            // With both ids missing, there is one error for each.
            Assert.Equal(2, Errors(validator.Validate(new EndpointReference())));
        }

        [Fact]
        public void VenueRequest_NeedsNameLocationAndTwoNumberCoordinates()
        {
            var validator = new VenueRequestValidator();

            // Coordinates are two numbers separated by a comma, and a space is allowed after it.
            Assert.Equal(0, Errors(validator.Validate(new VenueRequest { Name = "v", Location = "l", Coordinates = "48.85, -2.35" })));
            // Coordinates are optional.
            Assert.Equal(0, Errors(validator.Validate(new VenueRequest { Name = "v", Location = "l" })));
            // A single number is one error.
            Assert.Equal(1, Errors(validator.Validate(new VenueRequest { Name = "v", Location = "l", Coordinates = "48.85" })));
            // The missing name and location give two errors, and the coordinates here are valid.
            Assert.Equal(2, Errors(validator.Validate(new VenueRequest { Coordinates = "1,2" })));
        }
    }
}
