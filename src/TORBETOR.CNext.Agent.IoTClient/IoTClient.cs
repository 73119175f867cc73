using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using MQTTnet.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.IoTClient.CustomException;
using TORBETOR.Logging;
using TORBETOR.Utility;

namespace TORBETOR.CNext.Agent.IoTClient
{
    /// <summary>
    /// The agent's session with its AWS IoT cloud: the thing is the hardware UUID, which is also the
    /// MQTT client id. The settings are read when used, not at construction, since they are loaded
    /// after the container builds this client.
    /// </summary>
    public class IoTClient : IIotClient
    {
        private readonly ILogger _log;
        private readonly IParameters _parameters;
        private readonly IMqttOverWebSocketConnection _connection;
        private readonly IAesEncryptor _aesEncryptor;
        private readonly object _connectLock = new object();

        /// <summary>
        /// The cloud's JSON is camel-cased (the shadow service needs "state" and "reported");
        /// names the models give explicitly, such as "@type", stay as they are.
        /// </summary>
        private static readonly JsonSerializerSettings CloudJson = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() }
        };

        public IoTClient(ILoggerProvider loggerProvider, IParameters parameters, IMqttOverWebSocketConnection connection, IAesEncryptor aesEncryptor)
        {
            _log = loggerProvider.GetLogger(typeof(IoTClient));
            _parameters = parameters;
            _connection = connection;
            _aesEncryptor = aesEncryptor;
            _connection.MessageReceived += OnMessageReceived;
        }

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        public event EventHandler<MessageReceivedEventArgs> ShadowMessageReceived;

        private static string ThingName => HardwareUuid.GetHardwareUuid();

        private static string ShadowTopicBase => $"$aws/things/{ThingName}/shadow/";

        public string ShadowUpdateAcceptedTopic => ShadowTopicBase + "update/accepted";

        public string ShadowGetAcceptedTopic => ShadowTopicBase + "get/accepted";

        /// <summary>
        /// The cloud replies on "{TopicPrefix}torbetor/devices/{thing}/…"; the values are the names
        /// the message receivers are registered under.
        /// </summary>
        public IReadOnlyDictionary<string, string> Topics
        {
            get
            {
                var deviceTopic = $"{_parameters.TopicPrefix}torbetor/devices/{ThingName}/";
                return new Dictionary<string, string>
                {
                    [deviceTopic + "locations"] = "locations",
                    [deviceTopic + "accounts"] = "account",
                    [deviceTopic + "link"] = "link",
                    [deviceTopic + "actions"] = "actions"
                };
            }
        }

        /// <summary>
        /// Throws MqttOverWebSocketConnectionException when the secret can't be decrypted or the
        /// session can't be opened, subscribed or asked for the shadow; a half-made session is closed.
        /// </summary>
        public void Connect()
        {
            lock (_connectLock)
            {
                var host = _parameters.CloudLink;
                _log.Info($"Connecting to the cloud {host} as {ThingName}");
                try
                {
                    var secretKey = _aesEncryptor.Decrypt(_parameters.CloudEncryptedSecretKey, _parameters.CloudEncryptionIv);
                    var url = SignedUrlBuilder.Build(_parameters.UseSecureProtocol ? "wss" : "ws", host,
                        _parameters.CloudRegion, _parameters.CloudAccessKey, secretKey, DateTime.UtcNow);
                    _connection.Connect(url, ThingName);
                    foreach (var topic in Topics.Keys.Concat(new[] { ShadowGetAcceptedTopic, ShadowUpdateAcceptedTopic }))
                    {
                        _connection.Subscribe(topic);
                    }
                    _connection.Publish(ShadowTopicBase + "get", string.Empty);
                }
                catch (Exception e) when (e is MqttCommunicationException || e is CryptographicException || e is FormatException)
                {
                    _connection.Disconnect();
                    throw new MqttOverWebSocketConnectionException($"Can't connect to the cloud {host}: {e.Message}", e);
                }
                _log.Info("Connected to the cloud");
            }
        }

        public bool IsConnected()
        {
            return _connection.IsConnected;
        }

        public void Disconnect()
        {
            _log.Info("Disconnecting from the cloud");
            _connection.Disconnect();
        }

        /// <summary>
        /// Throws ConnectionException when there is no session.
        /// </summary>
        public void SendMessage(Message message, string topic)
        {
            _log.Debug($"Send message to topic {topic}: {JsonConvert.SerializeObject(message.ClearSensitiveData(), CloudJson)}");
            Publish(topic, JsonConvert.SerializeObject(message, CloudJson));
        }

        public void UpdateShadow(object shadowDocument)
        {
            var document = JsonConvert.SerializeObject(shadowDocument, CloudJson);
            _log.Debug($"Update shadow: {document}");
            Publish(ShadowTopicBase + "update", document);
        }

        private void Publish(string topic, string payload)
        {
            if (!_connection.IsConnected)
            {
                throw new ConnectionException("The agent is not connected to the cloud.");
            }
            _connection.Publish(topic, payload);
        }

        /// <summary>
        /// Handler errors are logged here so that they never reach the connection's receive loop.
        /// </summary>
        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            try
            {
                if (Topics.ContainsKey(e.Topic))
                {
                    MessageReceived?.Invoke(this, e);
                }
                else if (e.Topic.StartsWith(ShadowTopicBase, StringComparison.Ordinal))
                {
                    ShadowMessageReceived?.Invoke(this, e);
                }
                else
                {
                    _log.Warn($"Message received on unexpected topic {e.Topic}");
                }
            }
            catch (Exception error)
            {
                _log.Error(error, $"Can't process the message received on topic {e.Topic}");
            }
        }
    }
}
