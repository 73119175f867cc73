using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Protocol;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.IoTClient;
using TORBETOR.CNext.Agent.IoTClient.CustomException;
using TORBETOR.Logging.NLog;
using TORBETOR.Utility;
using Xunit;
using Client = TORBETOR.CNext.Agent.IoTClient.IoTClient;

namespace TORBETOR.CNext.Agent.Tests.IoTClient
{
    public class IoTClientTests
    {
        // The stand-in cloud's settings: the secret below, encrypted with AesEncryptor's key.
        private const string AccessKey = "STANDINACCESSKEY0001";
        private const string EncryptedSecretKey = "/pMg+0I3dQxPSW5ffFaHDTmE03icdh3l4J26Dbt4zIyHtEBVtavLnjpiyh++ts4g";
        private const string EncryptionIv = "xOv6aCtExm++s3etXHZnbQ==";

        [Fact]
        public void SignedUrlAndSecretMatchKnownValues()
        {
            // Signature computed independently from the published SigV4 steps, AWS's example keys.
            var url = SignedUrlBuilder.Build("wss", "example.iot.us-east-1.amazonaws.com", "us-east-1",
                "AKIAIOSFODNN7EXAMPLE", "wJalrXUtnFEMI/K7MDENG+bPxRfiCYEXAMPLEKEY", new DateTime(2015, 8, 30, 12, 36, 0, DateTimeKind.Utc));
            Assert.Equal("wss://example.iot.us-east-1.amazonaws.com/mqtt?X-Amz-Algorithm=AWS4-HMAC-SHA256" +
                         "&X-Amz-Credential=AKIAIOSFODNN7EXAMPLE%2F20150830%2Fus-east-1%2Fiotdevicegateway%2Faws4_request" +
                         "&X-Amz-Date=20150830T123600Z&X-Amz-SignedHeaders=host" +
                         "&X-Amz-Signature=1ef18df7afe54cfdc78d58a19f7ad929c5f09cab65e9f7387ce1ac216b159fa5", url);
            Assert.Equal("StandInCloudSecretKey/0001+local", new AesEncryptor().Decrypt(EncryptedSecretKey, EncryptionIv));
        }

        [Fact]
        public async Task ConnectsSubscribesAndExchangesMessagesThroughMosquitto()
        {
            var thing = HardwareUuid.GetHardwareUuid();
            var seen = new BlockingCollection<MqttApplicationMessage>();
            var received = new BlockingCollection<MessageReceivedEventArgs>();
            using (var broker = new Mosquitto())
            {
                var peer = new MqttFactory().CreateMqttClient();
                peer.ApplicationMessageReceived += (s, e) => seen.Add(e.ApplicationMessage);
                await peer.ConnectAsync(new MqttClientOptionsBuilder().WithWebSocketServer($"ws://127.0.0.1:{broker.WebSocketPort}/mqtt").Build());
                await peer.SubscribeAsync("$aws/things/+/shadow/get", MqttQualityOfServiceLevel.AtLeastOnce);
                await peer.SubscribeAsync("torbetor/devices/heartbeat/status", MqttQualityOfServiceLevel.AtLeastOnce);

                var client = new Client(new LoggerProvider(NLog.LogLevel.Off, NLog.LogLevel.Off, "", "", false, false),
                    new Settings { CloudLink = $"127.0.0.1:{broker.WebSocketPort}" }, new MqttOverWebSocketConnectionWrapper(), new AesEncryptor());
                client.MessageReceived += (s, e) => received.Add(e);
                client.ShadowMessageReceived += (s, e) => received.Add(e);
                client.Connect();
                Assert.True(client.IsConnected());
                Assert.True(seen.TryTake(out var shadowGet, 5000));
                Assert.Equal($"$aws/things/{thing}/shadow/get", shadowGet.Topic);

                foreach (var topic in new[] { $"torbetor/devices/{thing}/accounts", $"$aws/things/{thing}/shadow/get/accepted" })
                {
                    await peer.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload("{\"@id\":\"1\"}").Build());
                    Assert.True(received.TryTake(out var message, 5000));
                    Assert.Equal((topic, "{\"@id\":\"1\"}"), (message.Topic, message.Message));
                }

                var id = Guid.NewGuid();
                client.SendMessage(new Message { Type = "heartbeatRequest", Id = id }, "torbetor/devices/heartbeat/status");
                Assert.True(seen.TryTake(out var sent, 5000));
                Assert.Equal($"{{\"@type\":\"heartbeatRequest\",\"@id\":\"{id}\"}}", System.Text.Encoding.UTF8.GetString(sent.Payload));

                client.Disconnect();
                Assert.False(client.IsConnected());
                Assert.Throws<ConnectionException>(() => client.SendMessage(new Message(), "torbetor/x"));

                // A lost broker shows as not connected, and reconnecting fails with the type Server logs at Info.
                client.Connect();
                broker.Dispose();
                for (var wait = 0; client.IsConnected() && wait < 50; wait++) await Task.Delay(100);
                Assert.False(client.IsConnected());
                Assert.Throws<MqttOverWebSocketConnectionException>(() => client.Connect());
            }
        }

        private class Settings : IParameters
        {
            public void Load() { }
            public string UpdateParameterByKey(string key, string value) => null;
            public string UiFolder { get; }
            public string EventLogSource { get; }
            public string CorsAllowedOrigins { get; }
            public string CloudLink { get; set; }
            public int ThresholdMessageToKeepInDays { get; }
            public int JobNotificationsBatchSize { get; }
            public string MlsHost { get; }
            public TimeSpan DelayBetweenHeartbeatMessages { get; }
            public string CtsHost { get; }
            public int BandwidthLimit { get; }
            public string TopicPrefix { get; } = "";
            public int MaxJobNotificationsPerSeconds { get; }
            public bool UseSecureProtocol { get; set; }
            public string CloudRegion { get; set; } = "us-east-1";
            public string CloudAccessKey { get; set; } = AccessKey;
            public string CloudEncryptedSecretKey { get; set; } = EncryptedSecretKey;
            public string CloudEncryptionIv { get; set; } = EncryptionIv;
            public TimeSpan DelayBetweenMessageSentToTheCloud { get; }
        }
    }
}
