namespace TORBETOR.CNext.Agent.BusMessage.Interfaces
{
    /// <summary>
    /// Hands each message the client receives to its receiver. It has no members: the dispatcher
    /// subscribes to the client when it is built, so resolving it is what starts the dispatch.
    /// </summary>
    public interface IMessageDispatcher
    {
    }
}
