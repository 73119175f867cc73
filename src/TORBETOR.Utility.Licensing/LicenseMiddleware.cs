using Microsoft.Owin;
using Newtonsoft.Json;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.Utility.Web;
using TORBETOR.Utility.Web.Model;

namespace TORBETOR.Utility.Licensing
{
    public class LicenseMiddleware : OwinMiddleware
    {
        private readonly ILicenseValidation _licenseValidation;
        private readonly IParameters _parameters;

        private const string LicenseErrorMessage =
            "TORBETOR C-Next Agent License error. Your XSecure license is invalid. Please contact your administrator.";

        public LicenseMiddleware(OwinMiddleware next, ILicenseValidation licenseValidation, IParameters parameters)
            : base(next)
        {
            _licenseValidation = licenseValidation;
            _parameters = parameters;
        }

        public override async Task Invoke(IOwinContext context)
        {
            // The licence is checked again on every request, so a licence that expires or is
            // removed takes effect without restarting the service.
            if (!_licenseValidation.IsValid())
            {
                context.Response.ContentType = new MediaTypeHeaderValue("application/json").ToString();
                // CORS headers go on the error response as well, so a browser caller from an
                // allowed origin can read the JSON error instead of getting an opaque cross-origin
                // failure.
                SetCorsPolicy(context);

                // When it's a pre-request (OPTIONS) we do NOT reject it: the browser will act with the POST request because of the Access-Control-Allow-Origin header. 
                // If we reject the OPTIONS request with an http 401, the browser will skip the POST request and the call to our API will silently fail in the log.
                if (context.Request != null)
                {
                    // With no request there is no method to test, so the status code is left
                    // unchanged while the body is still written.
                    context.Response.StatusCode = context.Request.Method == "OPTIONS" ? 200 : 401;
                }
                await context.Response.WriteAsync(BuildJSonErrorResponse());
            }
            else
            {
                // Only requests with a valid licence reach the rest of the pipeline.
                await Next.Invoke(context);
            }
        }

        private static string BuildJSonErrorResponse()
        {
            Error error = new Error(ErrorCode.unauthorized, LicenseErrorMessage, null);
            // The shared formatter's serializer settings are used so this error has the same JSON
            // shape as errors from the API itself.
            var jsonMediaTypeFormatter = JsonMediaTypeFormatterFactory.Get();
            return JsonConvert.SerializeObject(error, jsonMediaTypeFormatter.SerializerSettings);
        }

        private void SetCorsPolicy(IOwinContext context)
        {
            // Check https://en.wikipedia.org/wiki/Cross-origin_resource_sharing for CORS explanation
            // See https://www.html5rocks.com/en/tutorials/cors/ for practical implementation
            // In general, browser sends a pre-request (OPTIONS verb header with 'Origin' parameter) and
            // our server must respond with a header named Access-Control-Allow-Origin followed by the origin of the call as its value
            // Request contains the 'Origin' header attribute & we validate it against our white list of domains for CORS
            var originHeader = context.Request.Headers.Get("Origin");

            var allowedOriginListText = _parameters.CorsAllowedOrigins;
            if (!string.IsNullOrWhiteSpace(allowedOriginListText))
            {
                var allowedOriginList = allowedOriginListText.Split(',');
                if (allowedOriginList.Length > 0)
                {
                    // Matching is exact and case-sensitive and does not trim spaces, so entries
                    // must be listed without spaces around the commas. A request with no Origin
                    // header gets no allow-origin header.
                    if (allowedOriginList.Any(item => item == originHeader))
                    {
                        context.Response.Headers.Add("Access-Control-Allow-Origin", new[] { originHeader }); // Response header required for CORS
                    }
                }
            }

            // The allowed headers and methods are added whatever the origin, but a browser still
            // blocks the call unless the allow-origin header was also set.
            if (context.Response.Headers != null)
            {
                context.Response.Headers.Add("Access-Control-Allow-Headers", new[] { "Authorization", "Content-Type", "Cache-Control", "Pragma" }); // Response header required for CORS
                context.Response.Headers.Add("Access-Control-Allow-Methods",new[] { "OPTIONS", "POST" }); // Response header required for CORS
            }
        }
    }
}
