namespace TORBETOR.CNext.Agent.Api
{
    /// <summary>
    /// Tells whether the media location service context has been sent.
    /// </summary>
    public interface IMediaLocationServiceContextManager
    {
        bool IsSet { get; set; }
    }
}
