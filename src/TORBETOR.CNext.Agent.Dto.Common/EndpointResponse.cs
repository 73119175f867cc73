namespace TORBETOR.CNext.Agent.Dto.Common
{
    /// <summary>
    /// A stored endpoint, as read back from the media location service; Id is the id it is kept
    /// under.
    /// </summary>
    public class EndpointResponse : EndpointRequest
    {
    }
}
