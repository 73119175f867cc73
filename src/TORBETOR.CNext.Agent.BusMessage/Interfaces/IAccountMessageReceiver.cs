namespace TORBETOR.CNext.Agent.BusMessage.Interfaces
{
    /// <summary>
    /// Account-list replies ("accountResponse" or "error").
    /// </summary>
    public interface IAccountMessageReceiver : IMessageReceiver
    {
    }
}
