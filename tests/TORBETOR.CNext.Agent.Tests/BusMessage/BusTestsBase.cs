/*
 * Fills the shared static Unity container before each bus test. The registrations are: a
 * parameters object and a unit-of-work factory over a JSON file in the test base directory, the
 * fake IoT client, a singleton shadow container and sender factory, and receivers and senders
 * named as the dispatcher resolves them by topic. The Collection attribute stops xUnit from
 * running these tests in parallel with each other while they share the container.
 * MessageDispatcher is constructed and not kept, so its routing comes from what it attaches to the
 * client during construction.
 */
using System;
using System.IO;
using TORBETOR.CNext.Agent.BusMessage;
using TORBETOR.CNext.Agent.BusMessage.Interfaces;
using TORBETOR.CNext.Agent.BusMessage.Receiver;
using TORBETOR.CNext.Agent.BusMessage.Receiver.Action;
using TORBETOR.CNext.Agent.BusMessage.Sender;
using TORBETOR.CNext.Agent.BusMessage.Shadow;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.DataLayer.StandIn;
using TORBETOR.CNext.Agent.IoTClient;
using TORBETOR.Logging;
using TORBETOR.Logging.NLog;
using TORBETOR.Monitoring.Common.Action.Client;
using TORBETOR.Utility;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.BusMessage
{
    /// <summary>
    /// Registers in the static container what the dispatcher, receivers and sender factory resolve
    /// (as the agent's UnityExtension does), with a fresh fake client and dispatcher per test.
    /// </summary>
    [Collection("DependencyResolver")]
    public abstract class BusTestsBase
    {
        /// <summary>
        /// Logging with both levels turned off, shared by every test.
        /// </summary>
        public static readonly ILoggerProvider Logger =
            new LoggerProvider(NLog.LogLevel.Off, NLog.LogLevel.Off, "", "", false, false);

        /// <summary>
        /// A new fake for each test instance, so the Sent list and Reply settings do not carry over
        /// between tests.
        /// </summary>
        protected readonly FakeIotClient Client = new FakeIotClient();

        /// <summary>The SQL Server stand-in loaded from its shipped file (TopicPrefix empty).</summary>
        public static StandInStore Store() =>
            new StandInStore(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standin-data.json"));

        protected BusTestsBase()
        {
            // A later registration of the same type and name replaces the earlier one, so each
            // test constructor overrides the previous test's client and instances.
            var c = DependencyResolver.UnityContainer;
            var data = new StandInUnitOfWorkFactory(Store());
            var parameters = new Parameters(data.CreateUnitOfWork(), Logger);
            // The parameters are loaded through the unit of work before they are registered.
            parameters.Load();
            c.RegisterInstance<IParameters>(parameters);
            c.RegisterInstance<IUnitOfWorkFactory>(data);
            c.RegisterInstance(Logger);
            c.RegisterInstance<IIotClient>(Client);
            c.RegisterType<IShadowContainer, ShadowContainer>(new ContainerControlledLifetimeManager());
            c.RegisterType<IMessageSenderFactory, MessageSenderFactory>(new ContainerControlledLifetimeManager());
            // These names match the receiver values in FakeIotClient.Topics, and that match is how
            // a topic reaches its receiver.
            c.RegisterType<IMessageReceiver, LocationsMessageReceiver>("locations");
            c.RegisterType<IMessageReceiver, AccountMessageReceiver>("account");
            c.RegisterType<IMessageReceiver, LinkMessageReceiver>("link");
            c.RegisterType<IMessageReceiver, ActionMessageReceiver>("actions");
            c.RegisterType<IShadowMessageReceiver, ShadowMessageReceiver>();
            c.RegisterType<IMessageSender, AccountMessageSender>("account");
            c.RegisterType<IMessageSender, LinkMessageSender>("link");
            c.RegisterType<IMessageSender, LocationsMessageSender>("locations");
            c.RegisterType<IWebApiClient, WebApiClient>();
            c.RegisterType<IMonitoringCommonActionClient, MonitoringCommonActionClient>(new ContainerControlledLifetimeManager());
            c.RegisterType<IUrlBuilder, UrlBuilder>();
            new MessageDispatcher(Client, Logger);
        }
    }
}
