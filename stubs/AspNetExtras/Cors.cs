// Stand-in for ASP.NET Web API CORS (Microsoft.AspNet.WebApi.Cors; not to be had here): answers
// preflight requests and marks the responses of the allowed origins.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Cors;

namespace System.Web.Http.Cors
{
    /// <summary>
    /// The CORS policy: comma-separated origins, request headers and methods, each "*" for any.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class EnableCorsAttribute : Attribute
    {
        public EnableCorsAttribute(string origins, string headers, string methods)
        {
            Origins = Split(origins);
            Headers = Split(headers);
            Methods = Split(methods);
        }

        public IList<string> Origins { get; }

        public IList<string> Headers { get; }

        public IList<string> Methods { get; }

        private static IList<string> Split(string values)
        {
            return (values ?? "").Split(',').Select(v => v.Trim()).Where(v => v.Length > 0).ToList();
        }

        internal static bool Allows(IList<string> allowed, string value, StringComparer comparer)
        {
            return allowed.Contains("*") || allowed.Contains(value, comparer);
        }
    }

    /// <summary>
    /// A request from an allowed origin gets Access-Control-Allow-Origin; a preflight (OPTIONS
    /// with Access-Control-Request-Method) is answered here: 200 with the allowed method and
    /// headers, or 400 when the policy refuses it.
    /// </summary>
    internal class CorsMessageHandler : DelegatingHandler
    {
        private readonly EnableCorsAttribute _policy;

        public CorsMessageHandler(EnableCorsAttribute policy)
        {
            _policy = policy;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var origin = request.Headers.TryGetValues("Origin", out var origins) ? origins.First() : null;
            if (origin == null)
            {
                return await base.SendAsync(request, cancellationToken);
            }

            var originAllowed = EnableCorsAttribute.Allows(_policy.Origins, origin, StringComparer.OrdinalIgnoreCase);
            if (request.Method == HttpMethod.Options && request.Headers.TryGetValues("Access-Control-Request-Method", out var methods))
            {
                var method = methods.First();
                var headers = request.Headers.TryGetValues("Access-Control-Request-Headers", out var values)
                    ? values.SelectMany(v => v.Split(',')).Select(h => h.Trim()).Where(h => h.Length > 0).ToList()
                    : new List<string>();
                if (!originAllowed || !EnableCorsAttribute.Allows(_policy.Methods, method, StringComparer.OrdinalIgnoreCase) ||
                    !headers.All(h => EnableCorsAttribute.Allows(_policy.Headers, h, StringComparer.OrdinalIgnoreCase)))
                {
                    // Answers 400 with no body, where Web API CORS adds the reasons as an error
                    // message.
                    return request.CreateResponse(HttpStatusCode.BadRequest);
                }

                var preflight = request.CreateResponse(HttpStatusCode.OK);
                preflight.Headers.Add("Access-Control-Allow-Origin", origin);
                preflight.Headers.Add("Access-Control-Allow-Methods", method);
                if (headers.Count > 0)
                {
                    preflight.Headers.Add("Access-Control-Allow-Headers", string.Join(",", headers));
                }

                return preflight;
            }

            var response = await base.SendAsync(request, cancellationToken);
            if (originAllowed)
            {
                // Echoes the request's origin even when the policy is "*", where Web API CORS
                // sends "*" unless credentials are supported.
                response.Headers.Add("Access-Control-Allow-Origin", origin);
            }

            return response;
        }
    }
}

namespace System.Web.Http
{
    public static class CorsHttpConfigurationExtensions
    {
        public static void EnableCors(this HttpConfiguration configuration, EnableCorsAttribute defaultPolicy)
        {
            // Every request gets this one policy; EnableCors attributes on controllers or actions
            // are ignored, unlike Web API CORS, where they override the default.
            configuration.MessageHandlers.Add(new CorsMessageHandler(defaultPolicy));
        }
    }
}
