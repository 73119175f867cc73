/*
 * Severity categories a notification can carry: success, warning, error or info.
 */
namespace TORBETOR.CNext.Agent.Domain
{
    public enum NotificationType
    {
        Success,
        Warning,
        Error,
        Info
    }
}
