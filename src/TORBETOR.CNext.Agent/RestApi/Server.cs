/*
 * Runs the agent at run time. Start opens four OWIN web apps on URLs from the API URL provider and
 * launches five polling loops. Each loop runs as a long-running task and pauses between passes on
 * its cancellation token's wait handle, so cancelling also wakes a pausing loop. Dispose cancels
 * the four token sources, disconnects the IoT client and then disposes each web host that was
 * started.
 */
using System;
using System.Data.Entity;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using TORBETOR.CNext.Agent.BusMessage;
using TORBETOR.CNext.Agent.BusMessage.Interfaces;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.DataLayerEF;
using TORBETOR.CNext.Agent.IoTClient;
using TORBETOR.CNext.Agent.Mapper;
using TORBETOR.CNext.Agent.Properties;
using TORBETOR.CNext.Agent.Proxy;
using TORBETOR.CNext.Agent.Proxy.Monitoring.v1;
using TORBETOR.Common.MediaLocationService.Client;
using TORBETOR.Common.TransferService.Client;
using TORBETOR.CNext.Agent.Proxy.Monitoring;
using TORBETOR.Logging;
using TORBETOR.Utility;
using Microsoft.Owin.Hosting;
using HttpMessageHandler = System.Net.Http.HttpMessageHandler;
using TORBETOR.CNext.Agent.Api;

namespace TORBETOR.CNext.Agent.RestApi
{
    public class Server : IDisposable
    {
        /// <summary>
        /// Handles returned by WebApp.Start. They stay null until Start runs and are set back to
        /// null when disposed, so a second Dispose skips them.
        /// </summary>
        private IDisposable _ui;
        private IDisposable _uiApi;
        private IDisposable _proxyApi;
        private IDisposable _monitoringApi;
        private readonly ILogger _log;
        private readonly IParameters _parameters;
        private readonly IIotClient _client;
        private readonly IMessageDispatcher _messageDispatcher;
        private readonly IMessageManager<Domain.Message> _messageManager;
        private readonly IMessageManager<Domain.Notification> _notificationMessageManager;
        private readonly IMediaLocationServiceClient _mediaLocationServiceClient;
        private readonly IHeartbeatMessageProcessor _heartbeatMessageProcessor;
        private readonly ITransferServiceClient _transferServiceClient;
        private readonly IMediaLocationServiceContextUpdater _mediaLocationServiceContextUpdater;
        private readonly CancellationTokenSource _reconnectCancellationTokenSource = new CancellationTokenSource();
        private readonly CancellationTokenSource _processHeartbeatMessageCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// The two Dequeue loops in Start share this source, so messages and notifications always
        /// stop together.
        /// </summary>
        private readonly CancellationTokenSource _dequeueCancellationTokenSource = new CancellationTokenSource();
        private readonly CancellationTokenSource _contextManagerCancellationTokenSource = new CancellationTokenSource();
        private readonly IApiUrlProvider _apiUrlProvider;
        private readonly ICertificateStore _certificateStore;
        /// <summary>
        /// Pause of 5 seconds between reconnect checks and between context updates.
        /// </summary>
        private static readonly TimeSpan ReconnectDelay = TimeSpan.FromSeconds(5);

        /// <summary>
        /// The dependencies are only stored here; nothing connects or listens until Start is
        /// called.
        /// </summary>
        public Server(ILoggerProvider loggerProvider, IParameters parameters, IIotClient client, IMessageDispatcher messageDispatcher,
            IMessageManager<Domain.Message> messageManager, IMessageManager<Domain.Notification> notificationMessageManager, IMediaLocationServiceClient mediaLocationServiceClient,
            IHeartbeatMessageProcessor heartbeatMessageProcessor, ITransferServiceClient transferServiceClient,
            IMediaLocationServiceContextUpdater mediaLocationServiceContextUpdater, IApiUrlProvider apiUrlProvider,
            ICertificateStore certificateStore)
        {
            _log = loggerProvider.GetLogger(typeof(Server));
            _parameters = parameters;
            _client = client;
            _messageDispatcher = messageDispatcher;
            _messageManager = messageManager;
            _notificationMessageManager = notificationMessageManager;
            _mediaLocationServiceClient = mediaLocationServiceClient;
            _heartbeatMessageProcessor = heartbeatMessageProcessor;
            _transferServiceClient = transferServiceClient;
            _mediaLocationServiceContextUpdater = mediaLocationServiceContextUpdater;
            _apiUrlProvider = apiUrlProvider;
            _certificateStore = certificateStore;
        }

        /// <summary>
        /// Prepares the database, settings and mappings, starts the four hosts, then sets the
        /// background work going: the cloud reconnect, the heartbeat, the dequeue of stored
        /// messages and notifications, and the media location context update.
        /// </summary>
        public void Start()
        {
            // The database and parameters come first, because the hosts and the protocol flag
            // below are read from _parameters after Load.
            InitializeDatabase();
            _parameters.Load();
            new ServiceMapper().Configure();

            _mediaLocationServiceClient.Host = _parameters.MlsHost;
            _transferServiceClient.Host = _parameters.CtsHost;

            // The certificate is checked only when the secure protocol is configured, and always
            // before any web app is started.
            if (_parameters.UseSecureProtocol)
            {
                _certificateStore.EnsureCertificateIsWellCreated(StoreName.My);
            }

            // If one WebApp.Start throws, the hosts started before it stay open and none of the
            // loops below is launched.
            _ui = WebApp.Start<StartupUi>(_apiUrlProvider.GetUiUrl());
            _uiApi = WebApp.Start<StartupUiApi>(_apiUrlProvider.GetUiApiUrl());
            _proxyApi = WebApp.Start<StartupProxyApi>(_apiUrlProvider.GetProxyApiUrl());
            _monitoringApi = WebApp.Start<StartupMonitoringApi>(_apiUrlProvider.GetMonitoringApiUrl());

            // Each pass connects the IoT client only when it reports no connection. A failed
            // Connect goes to ErrorHandler and is tried again on a later pass.
            StartLoop(() =>
            {
                if (!_client.IsConnected())
                {
                    _client.Connect();
                }
            }, ReconnectDelay, _reconnectCancellationTokenSource.Token);
            StartLoop(_heartbeatMessageProcessor.ProcessHeartbeatMessage, _parameters.DelayBetweenHeartbeatMessages,
                _processHeartbeatMessageCancellationTokenSource.Token);
            // Messages and notifications dequeue on separate loops with the same delay.
            StartLoop(_messageManager.Dequeue, _parameters.DelayBetweenMessageSentToTheCloud, _dequeueCancellationTokenSource.Token);
            StartLoop(_notificationMessageManager.Dequeue, _parameters.DelayBetweenMessageSentToTheCloud, _dequeueCancellationTokenSource.Token);
            StartLoop(_mediaLocationServiceContextUpdater.UpdateContext, ReconnectDelay, _contextManagerCancellationTokenSource.Token);
        }

        /// <summary>
        /// Runs the work on its own thread until the token is cancelled, waiting the delay between
        /// two runs; errors go through ErrorHandler and the loop goes on.
        /// </summary>
        private void StartLoop(Action work, TimeSpan delay, CancellationToken token)
        {
            // Passing the token to StartNew means a loop whose token is already cancelled never
            // starts. LongRunning asks the default scheduler for a dedicated thread instead of a
            // pool thread.
            Task.Factory.StartNew(() =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        work();
                    }
                    catch (Exception e)
                    {
                        ErrorHandler(e);
                    }

                    // Waiting on the token's handle rather than sleeping returns at once on
                    // cancellation, so a stop does not wait out the full delay.
                    token.WaitHandle.WaitOne(delay);
                }
            }, token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private void ErrorHandler(Exception e)
        {
            // The match is on the exact type, so a subclass of
            // MqttOverWebSocketConnectionException is logged as an error rather than as info.
            if (e.GetType() == typeof(MqttOverWebSocketConnectionException))
            {
                _log.Info(e.Message);
            }
            else
            {
                _log.Error(e, e.Message);
            }
            // This adds a fixed 5 s pause after every failure on top of the loop delay. For
            // example, a failing heartbeat loop with a 30 s delay runs again about 35 s later.
            // This pause ignores the token, so a stop can take up to 5 s longer.
            Thread.Sleep(5000);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the explicit Dispose path does any cleanup.
            if (!disposing) return;

            Console.WriteLine(Resources.CNextAgentService_StoppingMessage);

            // Each Cancel sits in its own try, so one failing cancellation does not keep the
            // others, the disconnect or the host shutdown from running.
            try
            {
                // Cancelling only signals the loops. A pass already inside its work delegate
                // finishes before its loop checks the token again.
                _reconnectCancellationTokenSource.Cancel();
            }
            catch (Exception e)
            {
                _log.Debug("An error occured when canceling reconnect : " + e.Message);
            }

            try
            {
                _contextManagerCancellationTokenSource.Cancel();
            }
            catch (Exception e)
            {
                _log.Debug("An error occured when canceling contextManager : " + e.Message);
            }

            try
            {
                _processHeartbeatMessageCancellationTokenSource.Cancel();
            }
            catch (Exception e)
            {
                _log.Debug("An error occured when canceling processHeartbeatMessage : " + e.Message);
            }

            try
            {
                _dequeueCancellationTokenSource.Cancel();
            }
            catch (Exception e)
            {
                _log.Debug("An error occured when canceling dequeue : " + e.Message);
            }

            // The disconnect comes after the reconnect token is cancelled, so later passes of that
            // loop do not connect the client again.
            _client.Disconnect();

            // The hosts are stopped in the order they were started: UI, UI API, proxy API,
            // monitoring API.
            if (_ui != null)
            {
                _log.Debug("Stopping ui");
                _ui.Dispose();
                _ui = null;
            }

            if (_uiApi != null)
            {
                _log.Debug("Stopping ui Api");
                _uiApi.Dispose();
                _uiApi = null;
            }

            if (_proxyApi != null)
            {
                _log.Debug("Stopping proxy Api");
                _proxyApi.Dispose();
                _proxyApi = null;
            }

            if (_monitoringApi != null)
            {
                _log.Debug("Stopping monitoring Api");
                _monitoringApi.Dispose();
                _monitoringApi = null;
            }

            Console.WriteLine(Resources.CNextAgentService_StoppedMessage);
        }

        /// <summary>
        /// Initialize(false) runs the Entity Framework initializer for this context only if it has
        /// not yet run in this app domain. The context is disposed straight after.
        /// </summary>
        private static void InitializeDatabase()
        {
            using (var dbContext = new CNextAgentDbContext())
            {
                dbContext.Database.Initialize(false);
            }
        }
    }
}
