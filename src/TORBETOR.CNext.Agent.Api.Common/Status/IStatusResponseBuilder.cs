namespace TORBETOR.CNext.Agent.Api.Common.Status
{
    public interface IStatusResponseBuilder
    {
        /// <summary>
        /// The agent's status at the time of the call.
        /// </summary>
        StatusResponse Build();
    }
}
