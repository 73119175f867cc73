// Stand-in for the TORBETOR.Utility.Web library (not to be had here): the base of the Web API
// startups, with exceptions answered as Error bodies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using System.Web.Http.ExceptionHandling;
using System.Web.Http.Results;
using Microsoft.Owin;
using Newtonsoft.Json;
using Owin;
using TORBETOR.Utility.Web.Model;
using Unity;

namespace TORBETOR.Utility.Web
{
    /// <summary>
    /// An OWIN startup that serves, with attribute routing, the controllers of the assembly of
    /// the derived startup, after the added middlewares. A ControllerException is answered with
    /// its Error, an exception of a handled type with the Error of its handler (the handler of
    /// its nearest type), any other with unhandled_exception; the HTTP status is that of the
    /// error code, and OnError is told of each.
    /// </summary>
    public abstract class Startup
    {
        private readonly Dictionary<Type, Func<Exception, Error>> _exceptionHandlers = new Dictionary<Type, Func<Exception, Error>>();
        private readonly List<KeyValuePair<Type, object[]>> _middlewares = new List<KeyValuePair<Type, object[]>>();
        private readonly List<JsonConverter> _jsonConverters = new List<JsonConverter>();
        private bool _versioned;

        protected Startup()
        {
            AddExceptionHandler<ControllerException>(exception => exception.Error);
        }

        /// <summary>
        /// The container that controllers and their dependencies are resolved from.
        /// </summary>
        protected abstract IUnityContainer UnityContainer { get; }

        /// <summary>
        /// Answers exceptions of type <typeparamref name="TException"/> (and of its subtypes that
        /// have no handler of their own) with the Error that <paramref name="handler"/> makes.
        /// </summary>
        protected void AddExceptionHandler<TException>(Func<TException, Error> handler) where TException : Exception
        {
            _exceptionHandlers[typeof(TException)] = exception => handler((TException)exception);
        }

        /// <summary>
        /// Runs <typeparamref name="TMiddleware"/>, built with the rest of the pipeline and
        /// <paramref name="args"/>, before Web API, in the order added.
        /// </summary>
        protected void AddMiddleware<TMiddleware>(params object[] args) where TMiddleware : OwinMiddleware
        {
            _middlewares.Add(new KeyValuePair<Type, object[]>(typeof(TMiddleware), args));
        }

        /// <summary>
        /// Adds a converter to this API's JSON. It always writes the responses; it reads the
        /// request bodies only when <paramref name="readRequests"/> is true, otherwise they are read
        /// as without it.
        /// </summary>
        protected void AddJsonConverter(JsonConverter converter, bool readRequests = true)
        {
            _jsonConverters.Add(readRequests ? converter : new WriteOnlyConverter(converter));
        }

        /// <summary>
        /// Lets controllers declare the versions they serve (ApiVersion), so controllers of two
        /// versions may share a name (v0 and v1 MonitoringController). Every versioned route of these
        /// APIs is unique, so the route alone selects the action; only the controller mapping,
        /// which Web API keys by name and where it drops a name found twice, is keyed by full name.
        /// </summary>
        protected void AddApiVersionning()
        {
            _versioned = true;
        }

        /// <summary>
        /// Called with the configuration once it is set up, before the server starts.
        /// </summary>
        protected virtual void ExtendedConfiguration(HttpConfiguration configuration)
        {
        }

        /// <summary>
        /// Called for each exception answered with an error.
        /// </summary>
        protected virtual void OnError(Error error, Exception exception)
        {
        }

        /// <summary>
        /// Called by the OWIN host to build the pipeline.
        /// </summary>
        public void Configuration(IAppBuilder appBuilder)
        {
            var formatter = JsonMediaTypeFormatterFactory.Get();
            _jsonConverters.ForEach(formatter.SerializerSettings.Converters.Add);

            var configuration = new HttpConfiguration { DependencyResolver = new DependencyResolver(UnityContainer) };
            configuration.Formatters.Clear();
            configuration.Formatters.Add(formatter);
            configuration.Services.Replace(typeof(IAssembliesResolver), new StartupAssembliesResolver(GetType().Assembly));
            configuration.Services.Replace(typeof(IExceptionHandler), new ErrorExceptionHandler(this, formatter));
            if (_versioned)
            {
                configuration.Services.Replace(typeof(IHttpControllerSelector), new VersionedControllerSelector(configuration));
            }
            configuration.MapHttpAttributeRoutes();
            ExtendedConfiguration(configuration);
            configuration.EnsureInitialized();

            foreach (var middleware in _middlewares)
            {
                appBuilder.Use(middleware.Key, middleware.Value);
            }

            appBuilder.UseWebApi(configuration);
        }

        private Error ToError(Exception exception)
        {
            for (var type = exception.GetType(); type != null; type = type.BaseType)
            {
                if (_exceptionHandlers.TryGetValue(type, out var handler))
                {
                    return handler(exception);
                }
            }

            return new Error(ErrorCode.unhandled_exception, exception.Message);
        }

        private class StartupAssembliesResolver : IAssembliesResolver
        {
            private readonly Assembly _assembly;

            public StartupAssembliesResolver(Assembly assembly)
            {
                _assembly = assembly;
            }

            public ICollection<Assembly> GetAssemblies() => new[] { _assembly };
        }

        private class VersionedControllerSelector : DefaultHttpControllerSelector
        {
            private readonly HttpConfiguration _configuration;

            public VersionedControllerSelector(HttpConfiguration configuration) : base(configuration)
            {
                _configuration = configuration;
            }

            public override IDictionary<string, HttpControllerDescriptor> GetControllerMapping()
            {
                return _configuration.Services.GetHttpControllerTypeResolver()
                    .GetControllerTypes(_configuration.Services.GetAssembliesResolver())
                    .ToDictionary(t => t.FullName, t => new HttpControllerDescriptor(_configuration, t.Name.Substring(0, t.Name.Length - ControllerSuffix.Length), t));
            }
        }

        private class ErrorExceptionHandler : IExceptionHandler
        {
            private readonly Startup _startup;
            private readonly MediaTypeFormatter _formatter;

            public ErrorExceptionHandler(Startup startup, MediaTypeFormatter formatter)
            {
                _startup = startup;
                _formatter = formatter;
            }

            public Task HandleAsync(ExceptionHandlerContext context, CancellationToken cancellationToken)
            {
                var error = _startup.ToError(context.Exception);
                _startup.OnError(error, context.Exception);
                var response = new HttpResponseMessage(error.Code?.HttpStatusCode ?? HttpStatusCode.InternalServerError)
                {
                    Content = new ObjectContent<Error>(error, _formatter),
                    RequestMessage = context.Request
                };
                context.Result = new ResponseMessageResult(response);
                return Task.CompletedTask;
            }
        }
    }
}
