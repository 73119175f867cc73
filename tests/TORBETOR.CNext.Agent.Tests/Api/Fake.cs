using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using TORBETOR.Logging;

namespace TORBETOR.CNext.Agent.Tests.Api
{
    /// <summary>An interface whose every call goes to one function (name, arguments) and is recorded.</summary>
    public class Fake<T> : RealProxy
    {
        private readonly Func<string, object[], object> _call;

        public List<string> Calls { get; } = new List<string>();

        public Fake(Func<string, object[], object> call = null) : base(typeof(T))
        {
            // Without a function, each call returns null.
            _call = call ?? ((n, a) => null);
        }

        public T Object => (T)GetTransparentProxy();

        public override IMessage Invoke(IMessage message)
        {
            var call = (IMethodCallMessage)message;
            Calls.Add(call.MethodName);
            try
            {
                // An exception thrown by the function is passed back in the ReturnMessage, so the
                // caller sees it as if the interface method had thrown it.
                return new ReturnMessage(_call(call.MethodName, call.Args), null, 0, call.LogicalCallContext, call);
            }
            catch (Exception e)
            {
                return new ReturnMessage(e, call);
            }
        }
    }

    public static class Fake
    {
        /// <summary>A logger provider whose loggers write nothing.</summary>
        public static ILoggerProvider Log() => new Fake<ILoggerProvider>((n, a) => new Fake<ILogger>().Object).Object;
    }
}
