namespace TORBETOR.CNext.Agent.BusMessage.Interfaces
{
    /// <summary>
    /// Remote actions sent by the cloud ("actions").
    /// </summary>
    public interface IActionMessageReceiver : IMessageReceiver
    {
    }
}
