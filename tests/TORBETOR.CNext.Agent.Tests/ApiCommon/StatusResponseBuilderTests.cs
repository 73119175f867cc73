/*
 * Builds a status response from one object that serves as the cloud client, the internet check and
 * the clock check. The test verifies that each field is copied from its source and that the
 * version comes from the running release. The two cases compare connected, online and synchronized
 * with disconnected, offline and an unknown clock state.
 */
using System;
using System.Collections.Generic;
using TORBETOR.CNext.Agent.Api.Common.Status;
using TORBETOR.CNext.Agent.IoTClient;
using TORBETOR.Utility;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.ApiCommon
{
    public class StatusResponseBuilderTests
    {
        [Theory]
        [InlineData(true, InternetConnectionStatus.Online, true)]
        [InlineData(false, InternetConnectionStatus.Offline, null)]
        public void ReportsCloudLinkInternetClockAndVersion(bool connected, InternetConnectionStatus internet, bool? synchronized)
        {
            // The same Sources instance is passed for all three constructor parameters.
            var sources = new Sources { Connected = connected, Internet = internet, Synchronized = synchronized };

            var status = new StatusResponseBuilder(sources, sources, sources).Build();

            Assert.Equal(connected, status.IsConnectedToCloud);
            Assert.Equal(internet, status.InternetConnection);
            Assert.Equal(synchronized, status.IsTimeSynchronized);
            Assert.Equal(Release.GetCurrent().Version.ToString(), status.Version);
        }

        /// <summary>
        /// Only IsConnected, Check and IsTimeSynchronized return set values. The other methods
        /// throw NotSupportedException, so a Build that called one of them would fail the test.
        /// </summary>
        private class Sources : IIotClient, IInternetConnection, ITimeSynchronizedChecker
        {
            public bool Connected;
            public InternetConnectionStatus Internet;
            public bool? Synchronized;

            public bool IsConnected() => Connected;
            public InternetConnectionStatus Check() => Internet;
            public bool? IsTimeSynchronized() => Synchronized;

            /// <summary>
            /// The empty accessors let a subscription succeed without storing any handler.
            /// </summary>
            public event EventHandler<MessageReceivedEventArgs> MessageReceived { add { } remove { } }
            public event EventHandler<MessageReceivedEventArgs> ShadowMessageReceived { add { } remove { } }
            public string ShadowUpdateAcceptedTopic => null;
            public string ShadowGetAcceptedTopic => null;
            public IReadOnlyDictionary<string, string> Topics => null;
            public void Connect() => throw new NotSupportedException();
            public void Disconnect() => throw new NotSupportedException();
            public void SendMessage(Message message, string topic) => throw new NotSupportedException();
            public void UpdateShadow(object shadowDocument) => throw new NotSupportedException();
            public InternetConnectionResult CheckFromWorldTimeApi() => throw new NotSupportedException();
            public InternetConnectionResult CheckFromWindowsTimeServer() => throw new NotSupportedException();
        }
    }
}
