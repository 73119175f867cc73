// Stand-in for Katana (Microsoft.Owin and its hosting, static-file and Web API parts; not to be
// had here): the OWIN context, middleware and the request pipeline built by IAppBuilder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Owin;

namespace Microsoft.Owin
{
    /// <summary>
    /// A middleware of the pipeline; Next is the rest of the pipeline after it.
    /// </summary>
    public abstract class OwinMiddleware
    {
        protected OwinMiddleware(OwinMiddleware next)
        {
            Next = next;
        }

        protected OwinMiddleware Next { get; }

        public abstract Task Invoke(IOwinContext context);
    }

    public interface IOwinContext
    {
        IOwinRequest Request { get; }

        IOwinResponse Response { get; }
    }

    public interface IOwinRequest
    {
        string Method { get; }

        Uri Uri { get; }

        /// <summary>The part of the path under which the application is hosted ("" at the root).</summary>
        PathString PathBase { get; }

        /// <summary>The rest of the path ("" or beginning with "/").</summary>
        PathString Path { get; }

        IHeaderDictionary Headers { get; }

        Stream Body { get; }

        bool IsLocal { get; }
    }

    public interface IOwinResponse
    {
        int StatusCode { get; set; }

        string ReasonPhrase { get; set; }

        string ContentType { get; set; }

        IHeaderDictionary Headers { get; }

        /// <summary>Buffered until the pipeline ends, then sent with the status and headers.</summary>
        Stream Body { get; }

        Task WriteAsync(string text);
    }

    /// <summary>
    /// Header names are case-insensitive; a header holds one or more values.
    /// </summary>
    public interface IHeaderDictionary : IEnumerable<KeyValuePair<string, string[]>>
    {
        /// <summary>The values joined with commas, or null when the header is absent.</summary>
        string this[string key] { get; set; }

        string Get(string key);

        void Add(string key, string[] values);

        bool Remove(string key);
    }

    public class HeaderDictionary : IHeaderDictionary
    {
        private readonly Dictionary<string, string[]> _headers = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        public string this[string key]
        {
            get { return Get(key); }
            set { _headers[key] = new[] { value }; }
        }

        public string Get(string key)
        {
            return _headers.TryGetValue(key, out var values) ? string.Join(",", values) : null;
        }

        public void Add(string key, string[] values)
        {
            _headers.Add(key, values);
        }

        public bool Remove(string key)
        {
            return _headers.Remove(key);
        }

        public IEnumerator<KeyValuePair<string, string[]>> GetEnumerator() => _headers.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct PathString
    {
        public PathString(string value)
        {
            Value = value ?? "";
        }

        public string Value { get; }

        public bool HasValue => !string.IsNullOrEmpty(Value);

        /// <summary>
        /// True when this path is <paramref name="other"/> or lies under it; the rest is "" or begins with "/".
        /// </summary>
        public bool StartsWithSegments(PathString other, out PathString remaining)
        {
            var value = Value ?? "";
            var prefix = (other.Value ?? "").TrimEnd('/');
            if (value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) &&
                (value.Length == prefix.Length || value[prefix.Length] == '/'))
            {
                remaining = new PathString(value.Substring(prefix.Length));
                return true;
            }

            remaining = new PathString("");
            return false;
        }

        public override string ToString() => Value ?? "";
    }

    public class OwinRequest : IOwinRequest
    {
        public string Method { get; set; }
        public Uri Uri { get; set; }
        public PathString PathBase { get; set; }
        public PathString Path { get; set; }
        public IHeaderDictionary Headers { get; } = new HeaderDictionary();
        public Stream Body { get; set; } = Stream.Null;
        public bool IsLocal { get; set; }
    }

    public class OwinResponse : IOwinResponse
    {
        public int StatusCode { get; set; } = 200;
        public string ReasonPhrase { get; set; }
        public IHeaderDictionary Headers { get; } = new HeaderDictionary();
        public Stream Body { get; } = new MemoryStream();

        public string ContentType
        {
            get { return Headers.Get("Content-Type"); }
            set { Headers["Content-Type"] = value; }
        }

        public Task WriteAsync(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            return Body.WriteAsync(bytes, 0, bytes.Length);
        }
    }

    public class OwinContext : IOwinContext
    {
        public OwinContext() : this(new OwinRequest(), new OwinResponse())
        {
        }

        public OwinContext(IOwinRequest request, IOwinResponse response)
        {
            Request = request;
            Response = response;
        }

        public IOwinRequest Request { get; }

        public IOwinResponse Response { get; }
    }

    /// <summary>
    /// A middleware given as a function of the context and of the rest of the pipeline.
    /// </summary>
    internal class DelegateMiddleware : OwinMiddleware
    {
        private readonly Func<IOwinContext, Func<Task>, Task> _handler;

        public DelegateMiddleware(OwinMiddleware next, Func<IOwinContext, Func<Task>, Task> handler) : base(next)
        {
            _handler = handler;
        }

        public override Task Invoke(IOwinContext context)
        {
            return _handler(context, () => Next.Invoke(context));
        }
    }

    /// <summary>
    /// The end of the pipeline: nothing handled the request, so it is not found.
    /// </summary>
    internal class NotFoundMiddleware : OwinMiddleware
    {
        public NotFoundMiddleware() : base(null)
        {
        }

        public override Task Invoke(IOwinContext context)
        {
            context.Response.StatusCode = 404;
            return Task.CompletedTask;
        }
    }
}

namespace Owin
{
    public interface IAppBuilder
    {
        /// <summary>Adds a middleware that may call the rest of the pipeline or end the request.</summary>
        IAppBuilder Use(Func<IOwinContext, Func<Task>, Task> handler);

        /// <summary>
        /// Adds a middleware of type <paramref name="middlewareType"/> (an OwinMiddleware), built
        /// with the rest of the pipeline followed by <paramref name="args"/>.
        /// </summary>
        IAppBuilder Use(Type middlewareType, params object[] args);
    }

    /// <summary>
    /// Builds the pipeline from the middlewares in the order they were added.
    /// </summary>
    public class AppBuilder : IAppBuilder
    {
        private readonly List<Func<OwinMiddleware, OwinMiddleware>> _middlewares = new List<Func<OwinMiddleware, OwinMiddleware>>();

        public IAppBuilder Use(Func<IOwinContext, Func<Task>, Task> handler)
        {
            _middlewares.Add(next => new DelegateMiddleware(next, handler));
            return this;
        }

        public IAppBuilder Use(Type middlewareType, params object[] args)
        {
            _middlewares.Add(next => (OwinMiddleware)Activator.CreateInstance(middlewareType, new object[] { next }.Concat(args).ToArray()));
            return this;
        }

        public OwinMiddleware Build()
        {
            OwinMiddleware pipeline = new NotFoundMiddleware();
            for (var i = _middlewares.Count - 1; i >= 0; i--)
            {
                pipeline = _middlewares[i](pipeline);
            }

            return pipeline;
        }
    }
}
