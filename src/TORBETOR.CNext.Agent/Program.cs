/*
 * Entry point of the agent. It registers the container extension, logs the current release and
 * resolves the Windows service. It then runs the service under the service control manager, or,
 * from an interactive session, in console mode until Enter is pressed.
 */
using TORBETOR.Logging;
using TORBETOR.Utility;
using Unity;
using System;
using System.ServiceProcess;
using Microsoft.Owin.Hosting;
using TORBETOR.CNext.Agent.RestApi;

namespace TORBETOR.CNext.Agent
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // register dependencies to the unity container
            DependencyResolver.UnityContainer.AddNewExtension<UnityExtension>();

            // ILoggerProvider is an interface, so it can only be resolved after the extension
            // added above has registered it.
            var loggerProvider = DependencyResolver.Resolve<ILoggerProvider>();
            var log = loggerProvider.GetLogger(typeof(Program));

            LogVersion(log);

            var service = DependencyResolver.Resolve<WindowsService>();

            if (Environment.UserInteractive)
            {
                service.StartConsole(args);
                // Console mode blocks here. Pressing Enter leads to Stop, which runs OnStop and so
                // disposes the server.
                Console.ReadLine();
                service.Stop();
            }
            else
            {
                ServiceBase.Run(service);
            }
        }

        /// <summary>
        /// Logs info on the current release, using the Version Tools
        /// </summary>
        /// <param name="logger"></param>
        private static void LogVersion(ILogger logger)
        {
            using (logger.LogicalContext.PushCategory(LogCategory.Version))
            {
                logger.Info(string.Format("Starting - {0}", Release.GetCurrent()));
            }
        }
    }
}
