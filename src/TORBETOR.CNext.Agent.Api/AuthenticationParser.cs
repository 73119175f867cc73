/*
 * Extracts a login and password from a Basic Authorization header. Each malformed case becomes a
 * ControllerException carrying an unauthorized or invalid_request error.
 */
namespace TORBETOR.CNext.Agent.Api
{
    using System;
    using System.Net.Http.Headers;
    using System.Text;
    using Utility.Web.Model;
    using CNext.Agent.Domain;
    using CNext.Agent.Api.Properties;

    public class AuthenticationParser
    {
        public static User Parse(HttpRequestHeaders requestHeaders)
        {
            var authHeader = requestHeaders.Authorization;

            // The scheme comparison is case-sensitive, so a header using lowercase basic is
            // rejected as unauthorized.
            if (authHeader == null || authHeader.Scheme != "Basic")
            {
                throw new ControllerException(
                    new Error(
                        ErrorCode.unauthorized,
                        Resources.BasicAuthenticationFailed));
            }

            var iso = Encoding.GetEncoding("iso-8859-1");
            string decodedToken;

            try
            {
                // A missing parameter decodes to an empty string, which the blank check below
                // catches. Invalid base64 becomes invalid_request.
                decodedToken = iso.GetString(Convert.FromBase64String(authHeader.Parameter ?? string.Empty));
            }
            catch (FormatException)
            {
                throw new ControllerException(new Error(ErrorCode.invalid_request, Resources.IncorrectHeaderFormat));
            }

            if (string.IsNullOrWhiteSpace(decodedToken))
            {
                throw new ControllerException(new Error(ErrorCode.invalid_request, Resources.IncorrectHeaderFormat));
            }

            var indexOfColon = decodedToken.IndexOf(':');

            if (indexOfColon < 0)
            {
                throw new ControllerException(new Error(ErrorCode.invalid_request, Resources.IncorrectHeaderFormat));
            }

            // Splitting at the first colon keeps later colons in the password: user:pa:ss gives
            // login user and password pa:ss, and a leading colon gives an empty login.
            var login = decodedToken.Substring(0, indexOfColon);

            var password = decodedToken.Substring(indexOfColon + 1);

            return new User(login, password);
        }
    }
}
