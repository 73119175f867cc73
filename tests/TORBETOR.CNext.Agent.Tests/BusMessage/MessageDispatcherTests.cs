/*
 * Feeds raw messages through the fake client into the dispatcher and checks where they arrive.
 * Topic messages go to the receiver registered under the topic's name. Shadow messages change the
 * shadow container only on the two accepted topics.
 */
using System;
using System.Collections.Generic;
using TORBETOR.CNext.Agent.BusMessage.Interfaces;
using TORBETOR.Utility;
using Unity;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.BusMessage
{
    public class MessageDispatcherTests : BusTestsBase
    {
        private class Recorder : IMessageReceiver
        {
            /// <summary>
            /// Records each request id the dispatcher passes, with null for a message that has
            /// none.
            /// </summary>
            public readonly List<Guid?> RequestIds = new List<Guid?>();
            public void Process(Guid? requestId, string message) => RequestIds.Add(requestId);
        }

        [Fact]
        public void RoutesByTopicToTheNamedReceiverOnce_AndSwallowsReceiverErrors()
        {
            var recorder = new Recorder();
            // Replaces the registered link receiver with the recorder for this test only.
            DependencyResolver.UnityContainer.RegisterInstance<IMessageReceiver>("link", recorder);
            Guid id = Guid.NewGuid(), requestId = Guid.NewGuid();

            Client.Receive("link", $"{{\"@type\":\"linkResponse\",\"@id\":\"{id}\",\"@requestId\":\"{requestId}\"}}");
            Client.Receive("link", $"{{\"@type\":\"linkResponse\",\"@id\":\"{id}\"}}");
            // This third message never reaches the recorder, as the expected list holds only two
            // ids. Its type differs from the topic, and its request id is blank.
            Client.Receive("link", $"{{\"@type\":\"actions\",\"@id\":\"{Guid.NewGuid()}\",\"@requestId\":\" \"}}");
            // The account receiver finds no sender waiting for this request id and throws.
            Client.Receive("account", $"{{\"@type\":\"accountResponse\",\"@id\":\"{Guid.NewGuid()}\",\"@requestId\":\"{requestId}\"}}");

            // The exception from the account receiver does not escape Receive, so the test reaches
            // this assertion.
            Assert.Equal(new Guid?[] { requestId, null }, recorder.RequestIds);
        }

        [Fact]
        public void ShadowAcceptedTopicsReachTheShadowReceiver_OtherShadowTopicsAreDropped()
        {
            // A shadow document whose reported last-sync day is the single-digit argument.
            string Document(int day) => $"{{\"state\":{{\"reported\":{{\"locationStatus\":{{\"lastSync\":\"2024-01-0{day}T00:00:00+00:00\"}}}}}}}}";
            var shadow = DependencyResolver.Resolve<IShadowContainer>();

            Client.ReceiveShadow(Client.ShadowGetAcceptedTopic, Document(1));
            Assert.Equal(1, shadow.GetLastReportedLocationSyncDate().Day);
            Client.ReceiveShadow(Client.ShadowUpdateAcceptedTopic, Document(2));
            Client.ReceiveShadow("$aws/things/thing/shadow/update/rejected", Document(3));
            Client.ReceiveShadow("$aws/things/thing/shadow/update", Document(4));

            // The rejected and the plain update topics leave the value from the update-accepted
            // document.
            Assert.Equal(2, shadow.GetLastReportedLocationSyncDate().Day);
        }
    }
}
