using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TORBETOR.CNext.Agent.BusMessage.Interfaces;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.DataLayer.StandIn;
using TORBETOR.CNext.Agent.IoTClient;
using TORBETOR.CNext.Agent.Mapper;
using TORBETOR.CNext.Agent.Tests.Api;
using TORBETOR.CNext.Agent.Tests.BusMessage;
using TORBETOR.CNext.Agent.Tests.Web;
using TORBETOR.Utility;
using TORBETOR.Utility.Licensing;
using Unity;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.Agent
{
    /// <summary>
    /// The agent's container as UnityExtension builds it, built again for each test (new singletons)
    /// over a new SQL Server stand-in, with quiet logs, no internet and the one test licence, which
    /// is XSecure's (invalid) unless a test sets Valid. With a cloud, the agent's client is connected
    /// to a CloudStandIn and has had its shadow; without, the cloud is unreachable.
    /// </summary>
    [Collection("DependencyResolver")]
    public abstract class AgentTestsBase : IDisposable
    {
        public static readonly TestLicence Licence = new TestLicence();
        protected readonly StandInStore Store = BusTestsBase.Store();
        protected readonly Cloud Cloud;
        private readonly List<IDisposable> _hosts = new List<IDisposable>();

        static AgentTestsBase()
        {
            new ServiceMapper().Configure();
        }

        protected AgentTestsBase(bool cloud = false)
        {
            Cloud = cloud ? new Cloud() : null;
            Set("CloudLink", Cloud?.Link ?? "127.0.0.1:1");
            DependencyResolver.UnityContainer.RegisterInstance(Store);
            DependencyResolver.UnityContainer.AddNewExtension<StandIns>();
            Resolve<IParameters>().Load();
            Licence.Valid = false;
            if (cloud)
            {
                Resolve<IMessageDispatcher>();
                Resolve<IIotClient>().Connect();
                Cloud.WaitFor("<- $aws/things/", "/shadow/update:");
            }
        }

        protected static T Resolve<T>() => DependencyResolver.Resolve<T>();

        protected IUnitOfWork Data() => new StandInUnitOfWork(Store);

        protected void Set(string key, string value)
        {
            using (var data = Data())
            {
                data.ConfigParamRepository.UpdateValue(key, value);
                data.Commit();
            }
        }

        protected void SetVenueActive(bool active)
        {
            using (var data = Data())
            {
                data.VenueRepository.Get(1).Active = active;
                data.Commit();
            }
        }

        /// <summary>A client of the startup's own pipeline, on a free local port.</summary>
        protected HttpClient Api<TStartup>()
        {
            var host = new ApiHost<TStartup>();
            _hosts.Add(host);
            return host.Client;
        }

        /// <summary>Sends the body (an object as JSON), POST when there is one; the status and the JSON answered.</summary>
        protected static (int Status, JToken Body) Call(HttpClient client, string path, object body = null, string method = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method ?? (body == null ? "GET" : "POST")), path);
            if (body != null) request.Content = body as HttpContent ?? new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            var response = client.SendAsync(request).Result;
            var text = response.Content.ReadAsStringAsync().Result;
            return ((int)response.StatusCode, text.Length == 0 ? null : JToken.Parse(text));
        }

        public virtual void Dispose()
        {
            _hosts.ForEach(h => h.Dispose());
            Resolve<IIotClient>().Disconnect();
            Cloud?.Dispose();
        }

        private class StandIns : UnityExtension
        {
            protected override void Initialize()
            {
                base.Initialize();
                Container.RegisterType<IUnitOfWork, StandInUnitOfWork>();
                Container.RegisterType<IUnitOfWorkFactory, StandInUnitOfWorkFactory>();
                Container.RegisterInstance(BusTestsBase.Logger);
                Container.RegisterInstance<ILicenseValidation>(Licence);
                Container.RegisterInstance(new Fake<IInternetConnection>((name, args) =>
                    name == "Check" ? (object)InternetConnectionStatus.Offline : new InternetConnectionResult()).Object);
            }
        }
    }

    /// <summary>The tests' licence validation: valid while a test says so, else XSecure's answer.</summary>
    public class TestLicence : ILicenseValidation
    {
        public bool Valid;

        public bool IsValid() => Valid || new XSecureLicenseValidation().IsValid();
    }
}
