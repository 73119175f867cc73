namespace TORBETOR.CNext.Agent.Api
{
    /// <summary>
    /// Sends the active venue's account to the media location service as its context.
    /// </summary>
    public interface IMediaLocationServiceContextUpdater
    {
        void UpdateContext();
    }
}
