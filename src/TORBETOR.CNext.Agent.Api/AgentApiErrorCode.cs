/*
 * Adds agent-specific status codes to the shared error-code set. Each is a static StatusCode field
 * whose value comes from the polymorphic enum registry when the class is first initialized.
 */
namespace TORBETOR.CNext.Agent.Api
{
    using Utility.Web.Model;
    using Utility.Web.Model.PolymorphicEnum;

    public class AgentApiErrorCode : ErrorCode
    {
        public AgentApiErrorCode()
        {
        }

        public static StatusCode ActiveVenueNotFound = PolymorphicEnum<int, StatusCode>.Register(null);

        public static StatusCode AccountNotFound = PolymorphicEnum<int, StatusCode>.Register(null);

        public static StatusCode LocationInsertionFailed = PolymorphicEnum<int, StatusCode>.Register(null);

        public static StatusCode InternalServerError = PolymorphicEnum<int, StatusCode>.Register(null);
    }
}
