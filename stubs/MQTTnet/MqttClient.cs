// Stand-in for the MQTTnet client (no net48 build to be had here): the members the IoTClient calls,
// as MQTT 3.1.1 over System.Net.WebSockets.ClientWebSocket (subprotocol "mqtt"): connect, subscribe,
// publish QoS 0/1, a receive loop, keep-alive pings and disconnect.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Client;
using MQTTnet.Exceptions;
using MQTTnet.Protocol;

namespace MQTTnet
{
    public class MqttFactory
    {
        public IMqttClient CreateMqttClient()
        {
            return new MqttClient();
        }
    }

    public class MqttApplicationMessage
    {
        public string Topic { get; set; }

        public byte[] Payload { get; set; }

        public MqttQualityOfServiceLevel QualityOfServiceLevel { get; set; }
    }

    public class MqttApplicationMessageBuilder
    {
        private readonly MqttApplicationMessage _message = new MqttApplicationMessage { Payload = new byte[0] };

        public MqttApplicationMessageBuilder WithTopic(string topic)
        {
            _message.Topic = topic;
            return this;
        }

        public MqttApplicationMessageBuilder WithPayload(string payload)
        {
            _message.Payload = Encoding.UTF8.GetBytes(payload ?? string.Empty);
            return this;
        }

        public MqttApplicationMessageBuilder WithAtLeastOnceQoS()
        {
            _message.QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce;
            return this;
        }

        public MqttApplicationMessage Build()
        {
            // Build returns the builder's own message every time, so later With calls also change
            // messages built earlier; MQTTnet's builder makes a new MqttApplicationMessage on each
            // Build.
            return _message;
        }
    }

    public class MqttApplicationMessageReceivedEventArgs : EventArgs
    {
        public MqttApplicationMessageReceivedEventArgs(MqttApplicationMessage applicationMessage)
        {
            ApplicationMessage = applicationMessage;
        }

        public MqttApplicationMessage ApplicationMessage { get; }
    }
}

namespace MQTTnet.Protocol
{
    /// <summary>
    /// This stub has no ExactlyOnce (2) member, unlike MQTTnet's enum, so QoS 2 cannot be chosen by
    /// name here.
    /// </summary>
    public enum MqttQualityOfServiceLevel
    {
        AtMostOnce = 0,
        AtLeastOnce = 1
    }
}

namespace MQTTnet.Exceptions
{
    /// <summary>
    /// A transport or protocol failure: socket errors, a refused CONNECT, a missing acknowledgement.
    /// </summary>
    public class MqttCommunicationException : Exception
    {
        public MqttCommunicationException(string message) : base(message)
        {
        }

        public MqttCommunicationException(Exception innerException) : base(innerException.Message, innerException)
        {
        }
    }
}

namespace MQTTnet.Client
{
    public class MqttClientWebSocketOptions
    {
        public string Uri { get; set; }
    }

    public interface IMqttClientOptions
    {
        string ClientId { get; }

        bool CleanSession { get; }

        TimeSpan KeepAlivePeriod { get; }

        TimeSpan CommunicationTimeout { get; }

        MqttClientWebSocketOptions ChannelOptions { get; }
    }

    public class MqttClientOptions : IMqttClientOptions
    {
        public string ClientId { get; set; } = Guid.NewGuid().ToString("N");

        public bool CleanSession { get; set; } = true;

        public TimeSpan KeepAlivePeriod { get; set; } = TimeSpan.FromSeconds(15);

        public TimeSpan CommunicationTimeout { get; set; } = TimeSpan.FromSeconds(10);

        public MqttClientWebSocketOptions ChannelOptions { get; set; }
    }

    public class MqttClientOptionsBuilder
    {
        private readonly MqttClientOptions _options = new MqttClientOptions();

        public MqttClientOptionsBuilder WithClientId(string clientId)
        {
            _options.ClientId = clientId;
            return this;
        }

        /// <summary>
        /// The full ws:// or wss:// URI, path and query included.
        /// </summary>
        public MqttClientOptionsBuilder WithWebSocketServer(string uri)
        {
            _options.ChannelOptions = new MqttClientWebSocketOptions { Uri = uri };
            return this;
        }

        public MqttClientOptionsBuilder WithCleanSession(bool value = true)
        {
            _options.CleanSession = value;
            return this;
        }

        public MqttClientOptionsBuilder WithKeepAlivePeriod(TimeSpan value)
        {
            _options.KeepAlivePeriod = value;
            return this;
        }

        public IMqttClientOptions Build()
        {
            return _options;
        }
    }

    public interface IMqttClient
    {
        /// <summary>
        /// Raised off the receive loop, one message at a time in arrival order, so a handler may
        /// publish and wait for its acknowledgement.
        /// </summary>
        event EventHandler<MqttApplicationMessageReceivedEventArgs> ApplicationMessageReceived;

        bool IsConnected { get; }

        Task ConnectAsync(IMqttClientOptions options);

        Task SubscribeAsync(string topic, MqttQualityOfServiceLevel qualityOfServiceLevel);

        Task PublishAsync(MqttApplicationMessage applicationMessage);

        Task DisconnectAsync();
    }

    public class MqttClient : IMqttClient
    {
        private const byte Connect = 0x10, ConnAck = 0x20, Publish = 0x30, PubAck = 0x40, Subscribe = 0x82,
            SubAck = 0x90, PingReq = 0xC0, PingResp = 0xD0, Disconnect = 0xE0;

        private readonly ConcurrentDictionary<ushort, TaskCompletionSource<byte[]>> _pending =
            new ConcurrentDictionary<ushort, TaskCompletionSource<byte[]>>();

        private IMqttClientOptions _options;
        private Channel _channel;
        private Task _dispatch = Task.CompletedTask;
        private int _packetId;
        private volatile bool _connected;

        public event EventHandler<MqttApplicationMessageReceivedEventArgs> ApplicationMessageReceived;

        public bool IsConnected => _connected;

        public async Task ConnectAsync(IMqttClientOptions options)
        {
            await DisconnectAsync().ConfigureAwait(false);
            _options = options;
            var channel = new Channel();
            try
            {
                using (var timeout = new CancellationTokenSource(options.CommunicationTimeout))
                {
                    var uri = new Uri(options.ChannelOptions.Uri);
                    await channel.Socket.ConnectAsync(uri, timeout.Token).ConfigureAwait(false);
                    var flags = (byte)(options.CleanSession ? 0x02 : 0x00);
                    var keepAlive = (ushort)options.KeepAlivePeriod.TotalSeconds;
                    await channel.SendAsync(Packet(Connect, Text("MQTT"), new byte[] { 4, flags }, Id(keepAlive), Text(options.ClientId))).ConfigureAwait(false);
                    var (header, body) = await channel.ReadPacketAsync(timeout.Token).ConfigureAwait(false);
                    if (header != ConnAck || body.Length < 2)
                    {
                        throw new MqttCommunicationException("The server did not answer CONNECT with CONNACK.");
                    }
                    if (body[1] != 0)
                    {
                        throw new MqttCommunicationException($"Connecting with the MQTT server failed (CONNACK return code {body[1]}).");
                    }
                }
            }
            catch (Exception e)
            {
                channel.Socket.Dispose();
                throw e as MqttCommunicationException ?? new MqttCommunicationException(e);
            }

            _channel = channel;
            _connected = true;
            var token = channel.Cancellation.Token;
            _ = Task.Run(() => ReceiveLoopAsync(channel, token));
            if (options.KeepAlivePeriod > TimeSpan.Zero)
            {
                _ = Task.Run(() => KeepAliveLoopAsync(channel, options.KeepAlivePeriod, token));
            }
        }

        public async Task SubscribeAsync(string topic, MqttQualityOfServiceLevel qualityOfServiceLevel)
        {
            var id = NextPacketId();
            var ack = await SendAndWaitAsync(id, Packet(Subscribe, Id(id), Text(topic), new[] { (byte)qualityOfServiceLevel })).ConfigureAwait(false);
            if (ack.Length < 3 || ack[2] == 0x80)
            {
                throw new MqttCommunicationException($"The server refused the subscription to '{topic}'.");
            }
        }

        public async Task PublishAsync(MqttApplicationMessage applicationMessage)
        {
            var topic = Text(applicationMessage.Topic);
            var payload = applicationMessage.Payload ?? new byte[0];
            if (applicationMessage.QualityOfServiceLevel == MqttQualityOfServiceLevel.AtMostOnce)
            {
                await ConnectedChannel().SendAsync(Packet(Publish, topic, payload)).ConfigureAwait(false);
                return;
            }
            var id = NextPacketId();
            await SendAndWaitAsync(id, Packet(Publish | 0x02, topic, Id(id), payload)).ConfigureAwait(false);
        }

        public async Task DisconnectAsync()
        {
            var channel = _channel;
            if (channel == null)
            {
                return;
            }
            var wasConnected = _connected;
            _connected = false;
            _channel = null;
            try
            {
                if (wasConnected)
                {
                    await channel.SendAsync(Packet(Disconnect)).ConfigureAwait(false);
                    await channel.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).ConfigureAwait(false);
                }
            }
            catch (Exception)
            {
                // the connection is already gone
            }
            Fail(channel, new MqttCommunicationException("The client disconnected."));
        }

        private Channel ConnectedChannel()
        {
            var channel = _channel;
            if (!_connected || channel == null)
            {
                throw new MqttCommunicationException("The client is not connected.");
            }
            return channel;
        }

        private ushort NextPacketId()
        {
            return (ushort)(Interlocked.Increment(ref _packetId) % 65535 + 1);
        }

        private async Task<byte[]> SendAndWaitAsync(ushort id, byte[] packet)
        {
            var channel = ConnectedChannel();
            var acknowledgement = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            _pending[id] = acknowledgement;
            try
            {
                await channel.SendAsync(packet).ConfigureAwait(false);
                var timeout = Task.Delay(_options.CommunicationTimeout);
                if (await Task.WhenAny(acknowledgement.Task, timeout).ConfigureAwait(false) == timeout)
                {
                    throw new MqttCommunicationException("Timeout while waiting for the server's acknowledgement.");
                }
                return await acknowledgement.Task.ConfigureAwait(false);
            }
            finally
            {
                _pending.TryRemove(id, out _);
            }
        }

        private async Task ReceiveLoopAsync(Channel channel, CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    var (header, body) = await channel.ReadPacketAsync(token).ConfigureAwait(false);
                    channel.Answered = true;
                    switch (header & 0xF0)
                    {
                        case Publish:
                            await ReceivePublishAsync(channel, header, body).ConfigureAwait(false);
                            break;
                        case PubAck:
                        case SubAck:
                            if (_pending.TryGetValue((ushort)(body[0] << 8 | body[1]), out var acknowledgement))
                            {
                                acknowledgement.TrySetResult(body);
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Fail(channel, e);
            }
        }

        private async Task ReceivePublishAsync(Channel channel, byte header, byte[] body)
        {
            var topicLength = body[0] << 8 | body[1];
            var message = new MqttApplicationMessage
            {
                Topic = Encoding.UTF8.GetString(body, 2, topicLength),
                QualityOfServiceLevel = (MqttQualityOfServiceLevel)((header >> 1) & 3)
            };
            var index = 2 + topicLength;
            if (message.QualityOfServiceLevel != MqttQualityOfServiceLevel.AtMostOnce)
            {
                await channel.SendAsync(Packet(PubAck, body.Skip(index).Take(2).ToArray())).ConfigureAwait(false);
                index += 2;
            }
            message.Payload = body.Skip(index).ToArray();
            _dispatch = _dispatch.ContinueWith(_ =>
                ApplicationMessageReceived?.Invoke(this, new MqttApplicationMessageReceivedEventArgs(message)),
                TaskScheduler.Default);
        }

        /// <summary>
        /// Pings once a keep-alive period; no packet at all since the last ping means the link is dead.
        /// </summary>
        private async Task KeepAliveLoopAsync(Channel channel, TimeSpan period, CancellationToken token)
        {
            try
            {
                while (true)
                {
                    await Task.Delay(period, token).ConfigureAwait(false);
                    if (!channel.Answered)
                    {
                        throw new MqttCommunicationException("The server did not answer the keep-alive ping.");
                    }
                    channel.Answered = false;
                    await channel.SendAsync(Packet(PingReq)).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Fail(channel, e);
            }
        }

        private void Fail(Channel channel, Exception reason)
        {
            if (Interlocked.CompareExchange(ref _channel, null, channel) == channel)
            {
                _connected = false;
            }
            if (channel.Closed)
            {
                return;
            }
            channel.Closed = true;
            channel.Cancellation.Cancel();
            foreach (var acknowledgement in _pending.Values)
            {
                acknowledgement.TrySetException(reason as MqttCommunicationException ?? new MqttCommunicationException(reason));
            }
            channel.Socket.Abort();
            channel.Socket.Dispose();
        }

        private static byte[] Id(ushort value)
        {
            return new[] { (byte)(value >> 8), (byte)value };
        }

        private static byte[] Text(string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            return Id((ushort)bytes.Length).Concat(bytes).ToArray();
        }

        private static byte[] Packet(byte header, params byte[][] parts)
        {
            var stream = new MemoryStream();
            stream.WriteByte(header);
            var length = parts.Sum(p => p.Length);
            do
            {
                var digit = (byte)(length % 128);
                length /= 128;
                stream.WriteByte(length > 0 ? (byte)(digit | 0x80) : digit);
            } while (length > 0);
            foreach (var part in parts)
            {
                stream.Write(part, 0, part.Length);
            }
            return stream.ToArray();
        }

        /// <summary>
        /// One WebSocket session: MQTT packets may span WebSocket messages or share one.
        /// </summary>
        private sealed class Channel
        {
            private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
            private readonly byte[] _buffer = new byte[8192];
            private int _offset;
            private int _count;

            public Channel()
            {
                Socket.Options.AddSubProtocol("mqtt");
            }

            public ClientWebSocket Socket { get; } = new ClientWebSocket();

            public CancellationTokenSource Cancellation { get; } = new CancellationTokenSource();

            public volatile bool Answered = true;

            public volatile bool Closed;

            public async Task SendAsync(byte[] packet)
            {
                await _sendLock.WaitAsync().ConfigureAwait(false);
                try
                {
                    await Socket.SendAsync(new ArraySegment<byte>(packet), WebSocketMessageType.Binary, true, CancellationToken.None).ConfigureAwait(false);
                }
                catch (Exception e) when (!(e is MqttCommunicationException))
                {
                    throw new MqttCommunicationException(e);
                }
                finally
                {
                    _sendLock.Release();
                }
            }

            public async Task<(byte header, byte[] body)> ReadPacketAsync(CancellationToken token)
            {
                var header = await ReadByteAsync(token).ConfigureAwait(false);
                int length = 0, multiplier = 1;
                byte digit;
                do
                {
                    digit = await ReadByteAsync(token).ConfigureAwait(false);
                    length += (digit & 0x7F) * multiplier;
                    multiplier *= 128;
                } while ((digit & 0x80) != 0);

                var body = new byte[length];
                for (var read = 0; read < length;)
                {
                    await FillAsync(token).ConfigureAwait(false);
                    var chunk = Math.Min(_count, length - read);
                    Buffer.BlockCopy(_buffer, _offset, body, read, chunk);
                    _offset += chunk;
                    _count -= chunk;
                    read += chunk;
                }
                return (header, body);
            }

            private async Task<byte> ReadByteAsync(CancellationToken token)
            {
                await FillAsync(token).ConfigureAwait(false);
                _count--;
                return _buffer[_offset++];
            }

            private async Task FillAsync(CancellationToken token)
            {
                while (_count == 0)
                {
                    var result = await Socket.ReceiveAsync(new ArraySegment<byte>(_buffer), token).ConfigureAwait(false);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        throw new MqttCommunicationException("The server closed the connection.");
                    }
                    _offset = 0;
                    _count = result.Count;
                }
            }
        }
    }
}
