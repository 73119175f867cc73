// Stand-in for the OWIN adapter of ASP.NET Web API (Microsoft.AspNet.WebApi.Owin; not to be had
// here): hands the requests of the pipeline to Web API's HttpServer.
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Hosting;
using System.Web.Http.Routing;

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        /// <summary>
        /// Web API answers the requests of its routes; a request that matches no route goes on to
        /// the rest of the pipeline. The server is never disposed, as disposing it would dispose
        /// the configuration and its dependency resolver.
        /// </summary>
        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
        {
            var invoker = new HttpMessageInvoker(new HttpServer(configuration), false);
            return app.Use(async (context, next) =>
            {
                var owinRequest = context.Request;
                using (var request = new HttpRequestMessage(new HttpMethod(owinRequest.Method), owinRequest.Uri))
                {
                    request.Content = new StreamContent(owinRequest.Body);
                    foreach (var header in owinRequest.Headers)
                    {
                        if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                        {
                            request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }

                    var policy = configuration.IncludeErrorDetailPolicy;
                    request.SetRequestContext(new HttpRequestContext
                    {
                        Configuration = configuration,
                        VirtualPathRoot = owinRequest.PathBase.HasValue ? owinRequest.PathBase.Value : "/",
                        IsLocal = owinRequest.IsLocal,
                        IncludeErrorDetail = policy == IncludeErrorDetailPolicy.Always ||
                            (policy != IncludeErrorDetailPolicy.Never && owinRequest.IsLocal),
                        Url = new UrlHelper(request)
                    });

                    using (var response = await invoker.SendAsync(request, CancellationToken.None))
                    {
                        if (response.StatusCode == System.Net.HttpStatusCode.NotFound && request.Properties.ContainsKey(HttpPropertyKeys.NoRouteMatched))
                        {
                            await next();
                            return;
                        }

                        context.Response.StatusCode = (int)response.StatusCode;
                        context.Response.ReasonPhrase = response.ReasonPhrase;
                        var headers = response.Content == null ? response.Headers : response.Headers.Concat(response.Content.Headers);
                        foreach (var header in headers)
                        {
                            context.Response.Headers.Remove(header.Key);
                            context.Response.Headers.Add(header.Key, header.Value.ToArray());
                        }

                        if (response.Content != null)
                        {
                            await response.Content.CopyToAsync(context.Response.Body);
                        }
                    }
                }
            });
        }
    }
}
