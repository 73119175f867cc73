/*
 * Severity levels for status details and error codes for failed monitoring calls.
 */
namespace TORBETOR.Monitoring.Common.Action.Client
{
    public enum Level
    {
        Information,
        Warning,
        Error
    }
    /// <summary>
    /// Exceptions and details hold these codes as member-name strings, which Status parses back by
    /// name.
    /// </summary>
    public enum StatusCode
    {
        unhandled_exception,
        action_not_allowed,
        id_not_found,
        request_timeout,
        invalid_request,
        invalid_parameter,
        missing_parameter,
        incomplete_parameter,
        linked_resource_not_found,
        service_unavailable,
        unauthorized,
        method_not_allowed,
        resource_gone,
        internal_server_error
    }

}
