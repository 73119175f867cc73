using TORBETOR.CNext.Agent.RestApi;
using TORBETOR.Logging;
using TORBETOR.Utility;
using System;
using System.Threading.Tasks;
using System.Configuration.Install;
using System.ServiceProcess;

namespace TORBETOR.CNext.Agent
{
    public class WindowsService : ServiceBase
    {
        private System.ComponentModel.IContainer components;
        private readonly Server _server;
        private readonly ILogger _log;

        /// <summary>
        /// All agents should have only one instance of the service.
        /// From https://stackoverflow.com/questions/4802579/what-does-it-mean-the-servicebase-class-supports-only-one-service-per-process:
        /// "However, you can create multiple instances of your class (such as in client code with new [YourServiceClass]() even in the main body of Main()) 
        /// but be ensure you do not invoke the Run() method multiple times or with more than one instance - doing so will throw an exception."
        /// </summary>
        public WindowsService(Server server, ILoggerProvider loggerProvider)
        {
            _server = server;
            _log = loggerProvider.GetLogger(typeof(WindowsService));
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // OnStart returns at once and the server starts on a pool thread. The service is
            // therefore reported as started before Server.Start finishes, and start errors only
            // reach the log.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    _log.Info("Service starting - " + Release.GetCurrent().ProductName);
                    _server.Start();
                    _log.Info("Service started - " + Release.GetCurrent().ProductName);
                }
                catch (Exception e)
                {
                    _log.Error(e,"Error while starting service : " + e.Message);
                    // A failed start goes through the normal stop path, so whatever Server.Start
                    // set up is disposed.
                    OnStop();
                }
            });
        }

        protected override void OnStop()
        {
            // Disposal runs as a separate task that OnStop waits for, so the process does not end
            // before the server has stopped. The rethrow below reaches the caller of OnStop.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    _log.Info("Service stopping - " + Release.GetCurrent().ProductName);
                    _server?.Dispose();
                    _log.Info("Service stopped - " + Release.GetCurrent().ProductName);
                }
                catch (Exception e)
                {
                    _log.Error(e, "Error while stopping service : " + e.Message);
                    throw;
                }
            }).Wait();
        }

        /// <summary>
        /// Console mode reuses the service start path, and ServiceBase.Run is never called in this
        /// mode.
        /// </summary>
        public void StartConsole(string[] args)
        {
            OnStart(args);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ServiceName = Release.GetCurrent().ProductName;
        }
    }
}
