namespace TORBETOR.CNext.Agent.BusMessage.Interfaces
{
    /// <summary>
    /// Location replies ("getLocationsResponse", "getLocationsIdResponse", "putLocationsResponse"
    /// or "error").
    /// </summary>
    public interface ILocationsMessageReceiver : IMessageReceiver
    {
    }
}
