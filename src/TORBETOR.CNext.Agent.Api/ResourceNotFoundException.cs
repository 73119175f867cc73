/*
 * Exception carrying the kind and id of a missing resource. Its constructor sets no message.
 */
namespace TORBETOR.CNext.Agent.Api
{
    using System;

    public class ResourceNotFoundException : Exception
    {
        public string Resource { get; }

        public string Id { get; }

        public ResourceNotFoundException(string resource, string id)
        {
            Resource = resource;
            Id = id;
        }
    }
}
