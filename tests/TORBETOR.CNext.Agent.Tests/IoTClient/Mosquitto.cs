using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TORBETOR.CNext.Agent.Tests.IoTClient
{
    /// <summary>
    /// A mosquitto broker of its own on free 127.0.0.1 ports: a WebSocket listener and the TCP one
    /// mosquitto needs beside it.
    /// </summary>
    public sealed class Mosquitto : IDisposable
    {
        private readonly Process _process;
        private readonly string _config = Path.GetTempFileName();

        public Mosquitto()
        {
            WebSocketPort = FreePort();
            // The TCP listener on its own free port is the one mosquitto needs beside the
            // WebSocket one. "protocol websockets" applies to the listener line just before it.
            // Persistence is off, so no state file is left behind.
            File.WriteAllText(_config, $"allow_anonymous true\npersistence false\nlistener {FreePort()} 127.0.0.1\n" +
                                       $"listener {WebSocketPort} 127.0.0.1\nprotocol websockets\n");
            var program = File.Exists("/usr/sbin/mosquitto") ? "/usr/sbin/mosquitto" : "mosquitto";
            _process = Process.Start(new ProcessStartInfo(program, $"-c {_config}") { UseShellExecute = false });
            // Polls at most 50 times, 100 ms apart, so about 5 s. The exception filter lets the
            // SocketException through once the tries run out or mosquitto has exited.
            for (var tries = 0; ; tries++)
            {
                try
                {
                    new TcpClient("127.0.0.1", WebSocketPort).Dispose();
                    return;
                }
                catch (SocketException) when (tries < 50 && !_process.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public int WebSocketPort { get; }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill();
                _process.WaitForExit();
            }
            File.Delete(_config);
        }

        /// <summary>
        /// The port is released again on Stop, so it is only likely to be free when the caller
        /// binds it.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
