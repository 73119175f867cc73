/*
 * Location sync states with explicit values 0 to 2.
 */
namespace TORBETOR.CNext.Agent.BusMessage.Shadow
{
    /// <summary>
    /// New/UpToDate/Unknown
    /// </summary>
    public enum LocationSyncStatus
    {
        /// <summary>
        /// New is 0, so it is the default value of an unassigned LocationSyncStatus field.
        /// </summary>
        New = 0,
        UpToDate = 1,
        Unknown = 2
    }
}
