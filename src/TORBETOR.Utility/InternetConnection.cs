/*
 * Checks internet reachability by asking one of two time sources for the current time, over HTTP
 * with a JSON reply or over SNTP on UDP port 123. A successful check returns Online with the
 * source's UTC time. Any exception turns a check into Offline with no time. Check tries the HTTP
 * source first and falls back to SNTP only when it fails.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Newtonsoft.Json;

namespace TORBETOR.Utility
{
    /// <summary>
    /// Outcome of one check, with the time the remote source gave when it answered.
    /// </summary>
    public class InternetConnectionResult
    {
        public InternetConnectionStatus Status { get; set; }
        public DateTime? UtcTime { get; set; }
    }

    /// <summary>
    /// Tells whether the internet is reachable by asking two time sources: the World Time API over
    /// HTTP and the Windows time server over SNTP.
    /// </summary>
    public class InternetConnection : IInternetConnection
    {
        private const string WorldTimeApiUrl = "http://worldtimeapi.org/api/ip";
        private const string WindowsTimeServer = "time.windows.com";
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

        public InternetConnectionStatus Check()
        {
            return CheckFromWorldTimeApi().Status == InternetConnectionStatus.Online ||
                   CheckFromWindowsTimeServer().Status == InternetConnectionStatus.Online
                ? InternetConnectionStatus.Online
                : InternetConnectionStatus.Offline;
        }

        public InternetConnectionResult CheckFromWorldTimeApi()
        {
            try
            {
                using (var client = new HttpClient { Timeout = Timeout })
                {
                    // Result blocks; a timeout, HTTP error or bad JSON surfaces as an exception
                    // and lands in the catch below as Offline.
                    var json = client.GetStringAsync(WorldTimeApiUrl).Result;
                    var worldTime = JsonConvert.DeserializeObject<WorldTimeApi>(json);
                    return Online(worldTime.DateTime.ToUniversalTime());
                }
            }
            catch (Exception)
            {
                return new InternetConnectionResult { Status = InternetConnectionStatus.Offline };
            }
        }

        /// <summary>
        /// One SNTP request (RFC 4330): the transmit timestamp of the reply is the server time.
        /// </summary>
        public InternetConnectionResult CheckFromWindowsTimeServer()
        {
            try
            {
                var request = new byte[48];
                // 0x1B is binary 00 011 011: leap indicator 0, version 3, mode 3; the other 47
                // bytes stay zero.
                request[0] = 0x1B; // version 3, client mode
                using (var udp = new UdpClient())
                {
                    // 5000 ms; when no reply arrives in time, Receive throws and the check reports
                    // Offline.
                    udp.Client.ReceiveTimeout = (int)Timeout.TotalMilliseconds;
                    udp.Connect(WindowsTimeServer, 123);
                    udp.Send(request, request.Length);
                    var remote = new IPEndPoint(IPAddress.Any, 0);
                    var reply = udp.Receive(ref remote);
                    // Bytes 40 to 47 hold the big-endian transmit timestamp: whole seconds since
                    // 1900, then a 32-bit binary fraction; a reply shorter than 48 bytes throws
                    // and gives Offline.
                    ulong seconds = (ulong)reply[40] << 24 | (ulong)reply[41] << 16 | (ulong)reply[42] << 8 | reply[43];
                    ulong fraction = (ulong)reply[44] << 24 | (ulong)reply[45] << 16 | (ulong)reply[46] << 8 | reply[47];
                    // Scales the fraction to milliseconds, e.g. 0x80000000 * 1000 / 2^32 = 500;
                    // both products fit in a ulong because each factor is below 2^32.
                    var milliseconds = seconds * 1000 + fraction * 1000 / 0x100000000UL;
                    return Online(new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds));
                }
            }
            catch (Exception)
            {
                return new InternetConnectionResult { Status = InternetConnectionStatus.Offline };
            }
        }

        private static InternetConnectionResult Online(DateTime utcTime)
        {
            return new InternetConnectionResult { Status = InternetConnectionStatus.Online, UtcTime = utcTime };
        }
    }
}
