/*
 * Sends an actions message through the fake IoT client, and checks the HTTP call that the action
 * receiver makes by capturing it with a local HttpListener. A second test pins how UrlBuilder
 * turns a host and an application name into a base URL.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using TORBETOR.CNext.Agent.BusMessage.Receiver.Action;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.BusMessage
{
    public class ActionMessageReceiverTests : BusTestsBase
    {
        [Fact]
        public void ActionsMessage_IsPostedToTheApplicationNamedByTheMessage()
        {
            // Binding to port 0 lets the operating system choose a free port, which is then
            // released for the HttpListener to take.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            string received = null;
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                // Serves exactly one request in the background. It records the method, path and
                // body, and answers with an empty JSON object.
                Task.Run(() =>
                {
                    var context = listener.GetContext();
                    using (var reader = new StreamReader(context.Request.InputStream))
                        received = $"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} {reader.ReadToEnd()}";
                    using (var writer = new StreamWriter(context.Response.OutputStream))
                        writer.Write("{}");
                });

                // The message names the listener address as ProxyHostname and cancel as its
                // Action, and it carries one job in Actions.
                Client.Receive("actions", $"{{\"@type\":\"actions\",\"@id\":\"{Guid.NewGuid()}\",\"Action\":\"cancel\"," +
                    $"\"ProxyHostname\":\"127.0.0.1:{port}\",\"ApplicationName\":\"XSquare\",\"Actions\":[{{\"JobId\":\"42\",\"Hostname\":\"h\"}}]}}");
            }

            // The doubled slash matches a root URL that ends with a slash, joined to a path that
            // starts with one. The Actions array is posted as the body.
            Assert.Equal("POST //api/monitoring/v0/jobs/action/cancel [{\"JobId\":\"42\",\"Hostname\":\"h\"}]", received);
        }

        [Fact]
        public void UrlBuilder_ViaNamesGivePort4200_XsquareTheRoot_OthersThrow()
        {
            // Both names tested for port 4200 give a URL with no trailing slash. The third known
            // name gives the root with a slash, and any other name throws
            // ArgumentOutOfRangeException.
            var builder = new UrlBuilder();
            Assert.Equal("http://host:4200", builder.BuildUrl("host", "VIA"));
            Assert.Equal("http://host:4200", builder.BuildUrl("host", "ipd-via"));
            Assert.Equal("http://host/", builder.BuildUrl("host", "XSquare"));
            Assert.StartsWith("Cannot build url for application 'other'",
                Assert.Throws<ArgumentOutOfRangeException>(() => builder.BuildUrl("host", "other")).Message);
        }
    }
}
