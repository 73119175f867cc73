using TORBETOR.CNext.Agent.Domain;

namespace TORBETOR.CNext.Agent.Proxy
{
    /// <summary>
    /// Provides methods to retrieve linked account details
    /// </summary>
    public interface IAccountHelper
    {
        /// <summary>
        /// Gets information about the linked account for this gateway
        /// </summary>
        /// <returns>The linked account</returns>
        Account GetLinkedAccount();
    }
}
