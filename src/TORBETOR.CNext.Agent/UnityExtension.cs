/*
 * Container extension holding the agent's registrations. Many shared services, such as the logger
 * provider, parameters, IoT client, message managers, dispatcher and service clients, are
 * container-controlled singletons, so every consumer sees the same instance and state; most of the
 * rest are transient. The media location and transfer service clients are logging decorators
 * around an inner client registered under the name "withoutLogging". Message receivers and senders
 * are registered under names such as "account" and "link". Program adds this extension before
 * resolving anything.
 */
using TORBETOR.CNext.Agent.Api;
using TORBETOR.CNext.Agent.Api.Location;
using TORBETOR.CNext.Agent.Api.Common.Status;
using TORBETOR.CNext.Agent.Api.Venue;
using TORBETOR.CNext.Agent.BusMessage;
using TORBETOR.CNext.Agent.BusMessage.Interfaces;
using TORBETOR.CNext.Agent.BusMessage.Receiver;
using TORBETOR.CNext.Agent.BusMessage.Receiver.Action;
using TORBETOR.CNext.Agent.BusMessage.Sender;
using TORBETOR.CNext.Agent.BusMessage.Shadow;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.DataLayerEF;
using TORBETOR.CNext.Agent.Dto.Common;
using TORBETOR.CNext.Agent.IoTClient;
using TORBETOR.CNext.Agent.Proxy;
using TORBETOR.CNext.Agent.Proxy.Monitoring.v1;
using TORBETOR.Common.MediaLocationService.Client;
using TORBETOR.Common.TransferService.Client;
using TORBETOR.CNext.Agent.Proxy.Monitoring;
using TORBETOR.Common.TransferService.Client.Location;
using TORBETOR.Logging;
using TORBETOR.Logging.NLog;
using TORBETOR.Monitoring.Common.Action.Client;
using TORBETOR.Utility;
using TORBETOR.Utility.Licensing;
using TORBETOR.Utility.Validation;
using Unity;
using Unity.Extension;
using Unity.Injection;
using Unity.Lifetime;
using System;
using System.Collections.Generic;
using NLog;
using TORBETOR.CNext.Agent.RestApi;
using EndpointRequest = TORBETOR.CNext.Agent.Dto.Common.EndpointRequest;

namespace TORBETOR.CNext.Agent
{
    public class UnityExtension : UnityContainerExtension
    {
        private const string ApplicationName = "TORBETOR.CNext.Agent";

        private const string LogPath = @"C:/TORBETORLogs/C-Next Agent";

        private const string CertificateFriendlyName = "CNext Agent Certificate";
        private const string AppId = "{5DDED036-D617-41B4-9428-921F3C82B9DC}";

        /// <summary>
        /// Unity calls this once when the extension is added. The logger provider is a singleton
        /// built with two Trace levels, LogPath and ApplicationName. Its last two flags are
        /// opposite values of Environment.UserInteractive, so a service run and a console run each
        /// get a different one of those outputs.
        /// </summary>
        protected override void Initialize()
        {
            // For the following loggers : for console mode the agent logger should not log information in file or event viewer
            Container.RegisterType<ILoggerProvider, LoggerProvider>(new ContainerControlledLifetimeManager(),
                new InjectionConstructor(
                    LogLevel.Trace, 
                    LogLevel.Trace, 
                    LogPath, 
                    ApplicationName, 
                    !Environment.UserInteractive,
                    Environment.UserInteractive));

            // ContainerControlledLifetimeManager makes each of these one instance per container:
            // the first resolve creates it and later resolves return that same object.
            Container.RegisterType<IShadowContainer, ShadowContainer>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IMessageManager<Domain.Message>, MessageManager>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IMessageManager<Domain.Notification>, NotificationManager>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IParameters, Parameters>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IIotClient, IoTClient.IoTClient>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IMqttOverWebSocketConnection, MqttOverWebSocketConnectionWrapper>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IAesEncryptor, AesEncryptor>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IMessageDispatcher, MessageDispatcher>(new ContainerControlledLifetimeManager());
            // No lifetime manager is given here, so the updater is transient, unlike the context
            // manager on the next line.
            Container.RegisterType<IMediaLocationServiceContextUpdater, MediaLocationServiceContextUpdater>();
            Container.RegisterType<IMediaLocationServiceContextManager, MediaLocationServiceContextManager>(new ContainerControlledLifetimeManager());
            // Two distinct IWebApiClient interfaces share a simple name, so each is written fully
            // qualified. They are transient, so each resolve creates a new one.
            Container.RegisterType<TORBETOR.Common.MediaLocationService.Client.IWebApiClient, TORBETOR.Common.MediaLocationService.Client.WebApiClient>();
            // This named registration holds the plain client. A default resolve of
            // IMediaLocationServiceClient returns the decorator below, which gets this named
            // instance injected as its inner client.
            Container.RegisterType<IMediaLocationServiceClient, MediaLocationServiceClient>("withoutLogging", new ContainerControlledLifetimeManager());
            // The decorator's constructor receives the "withoutLogging" client and the logger
            // provider. Both registrations are singletons, so one decorator always wraps one
            // shared inner client.
            Container.RegisterType<IMediaLocationServiceClient, MediaLocationServiceClientLoggingDecorator>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(new ResolvedParameter<IMediaLocationServiceClient>("withoutLogging"), new ResolvedParameter<ILoggerProvider>()));
            Container.RegisterType<TORBETOR.Common.TransferService.Client.IWebApiClient, TORBETOR.Common.TransferService.Client.WebApiClient>();
            // Same decorator arrangement as the media location client above.
            Container.RegisterType<ITransferServiceClient, TransferServiceClient>("withoutLogging", new ContainerControlledLifetimeManager());
            Container.RegisterType<ITransferServiceClient, TransferServiceClientLoggingDecorator>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(new ResolvedParameter<ITransferServiceClient>("withoutLogging"), new ResolvedParameter<ILoggerProvider>()));
            Container.RegisterType<TORBETOR.Monitoring.Common.Action.Client.IWebApiClient, TORBETOR.Monitoring.Common.Action.Client.WebApiClient>();
            Container.RegisterType<IMonitoringCommonActionClient, MonitoringCommonActionClient>(new ContainerControlledLifetimeManager());
            // These four receivers are named only, so ResolveAll of IMessageReceiver yields them,
            // while a plain unnamed Resolve finds no default mapping among them.
            Container.RegisterType<IMessageReceiver, LocationsMessageReceiver>("locations");
            Container.RegisterType<IMessageReceiver, AccountMessageReceiver>("account");
            Container.RegisterType<IMessageReceiver, LinkMessageReceiver>("link");
            Container.RegisterType<IMessageReceiver, ActionMessageReceiver>("actions");
            // The shadow receiver has its own interface and a single default, transient
            // registration.
            Container.RegisterType<IShadowMessageReceiver, ShadowMessageReceiver>();
            // The factory is a singleton. The senders below are named and transient, so each
            // resolve of one creates a new sender.
            Container.RegisterType<IMessageSenderFactory, MessageSenderFactory>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IMessageSender, AccountMessageSender>("account");
            Container.RegisterType<IMessageSender, LinkMessageSender>("link");
            Container.RegisterType<IMessageSender, HeartbeatMessageSender>("heartbeat");
            Container.RegisterType<IMessageSender, LocationsMessageSender>("locations");
            // Closing the generic interface over Message and over Notification selects a different
            // monitoring sender for each.
            Container.RegisterType<IMonitoringMessageSender<Domain.Message>, JobMonitoringMessageSender>();
            Container.RegisterType<IMonitoringMessageSender<Domain.Notification>, NotificationMonitoringMessageSender>();
            Container.RegisterType<ILicenseValidation, XSecureLicenseValidation>();
            Container.RegisterType<IFqnGenerator, FqnGenerator>();
            // UnitOfWork is transient, so each resolve gets a fresh instance rather than a shared
            // one.
            Container.RegisterType<IUnitOfWork, UnitOfWork>();
            Container.RegisterType<IUnitOfWorkFactory, UnitOfWorkFactory>();
            Container.RegisterType<IUrlBuilder, UrlBuilder>();
            Container.RegisterType<IInternetConnection, InternetConnection>();
            Container.RegisterType<IAccountHelper, AccountHelper>();
            Container.RegisterType<IHeartbeatMessageProcessor, HeartbeatMessageProcessor>();
            Container.RegisterType<IHeartbeatMessageBuilder, HeartbeatMessageBuilder>();
            Container.RegisterType<IApiUrlProvider, ApiUrlProvider>();
            // The certificate store is built from the machine name, CertificateFriendlyName and
            // AppId. It is transient, so these same values are passed to each new instance.
            Container.RegisterType<ICertificateStore, CertificateStore>(new InjectionConstructor(Environment.MachineName,
                CertificateFriendlyName,
                AppId));

            //Validators
            Container.RegisterType<IValidator<LocationRequest<EndpointRequest>>, LocationRequestValidator>();
            // Lookup matches the exact closed generic type. IValidator of List<HopRequest> and
            // IValidator of HopRequest are therefore separate registrations, and asking for
            // another collection type, such as IList<HopRequest>, would match neither.
            Container.RegisterType<IValidator<IEnumerable<ImportLocationRequest>>, ImportLocationRequestsValidator>();
            Container.RegisterType<IValidator<VenueRequest>, VenueRequestValidator>();
            Container.RegisterType<IValidator<EndpointReference>, EndpointReferenceValidator>();
            Container.RegisterType<IValidator<MessageRequest>, MessageRequestValidator>();
            Container.RegisterType<IValidator<List<HopRequest>>, HopRequestsValidator>();
            Container.RegisterType<IValidator<HopRequest>, HopRequestValidator>();
            Container.RegisterType<IValidator<NotificationRequest>, NotificationRequestValidator>();

            Container.RegisterType<IStatusResponseBuilder, StatusResponseBuilder>();
            Container.RegisterType<ITimeSynchronizedChecker, TimeSynchronizedChecker>();
        }
    }
}
