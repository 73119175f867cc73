namespace TORBETOR.CNext.Agent.BusMessage.Interfaces
{
    /// <summary>
    /// Link and unlink replies ("linkResponse", "unlinkResponse" or "error").
    /// </summary>
    public interface ILinkMessageReceiver : IMessageReceiver
    {
    }
}
