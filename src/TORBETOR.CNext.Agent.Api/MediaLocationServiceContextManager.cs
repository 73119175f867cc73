/*
 * Holds one flag telling whether the media location context was sent.
 */
namespace TORBETOR.CNext.Agent.Api
{
    public class MediaLocationServiceContextManager : IMediaLocationServiceContextManager
    {
        public bool IsSet { get; set; }
    }
}
