namespace TORBETOR.CNext.Agent
{
    /// <summary>
    /// The agent's own logging categories, numbered after the shared TORBETOR.Logging ones so a
    /// cast to that enum keeps them apart.
    /// </summary>
    public static class LoggingCustomContext
    {
        public enum LogCategory
        {
            ExternalProduct = 100
        }
    }
}
