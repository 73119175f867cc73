/*
 * Forwards action messages to the monitoring action client. It parses the message once as an
 * action request. For type "actions", it points the client at a URL built from the proxy host and
 * application name, then posts. Unlike the reply receivers, it ignores the request id and looks up
 * no sender, and any other type throws.
 */
using System;
using TORBETOR.CNext.Agent.BusMessage.Interfaces;
using TORBETOR.CNext.Agent.BusMessage.Model;
using TORBETOR.Logging;
using TORBETOR.Monitoring.Common.Action.Client;
using Newtonsoft.Json;

namespace TORBETOR.CNext.Agent.BusMessage.Receiver.Action
{
    public class ActionMessageReceiver: IActionMessageReceiver
    {
        private readonly ILogger _log;
        private readonly IMonitoringCommonActionClient _monitoringCommonActionClient;
        private readonly IUrlBuilder _urlBuilder;

        public ActionMessageReceiver(ILoggerProvider loggerProvider, IMonitoringCommonActionClient monitoringCommonActionClient, IUrlBuilder urlBuilder)
        {
            _log = loggerProvider.GetLogger(typeof(ActionMessageReceiver));
            _monitoringCommonActionClient = monitoringCommonActionClient;
            _urlBuilder = urlBuilder;
        }

        public void Process(Guid? requestId, string message)
        {
            _log.Debug($"Message received : {message}");

            var actionMessage = JsonConvert.DeserializeObject<ActionMessageRequest>(message);
            switch (actionMessage.Type)
            {
                case "actions":
                    // Host must be set before PostActions because the client is kept in a field
                    // and reused, so it holds whatever host the previous message set.
                    _monitoringCommonActionClient.Host = _urlBuilder.BuildUrl(actionMessage.ProxyHostname, actionMessage.ApplicationName);
                    _monitoringCommonActionClient.PostActions(actionMessage.Action, actionMessage.Actions);
                    break;

                default:
                    throw new Exception($"The @type {actionMessage.Type} is not supported.");
            }
        }
    }
}
