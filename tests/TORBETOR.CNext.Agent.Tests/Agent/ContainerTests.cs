/*
 * Builds the agent's container through AgentTestsBase and checks that it resolves the Windows
 * service and each ApiController found in the assemblies of the UI and public API startups.
 */
using System.Linq;
using System.Web.Http;
using TORBETOR.CNext.Agent.Api;
using TORBETOR.CNext.Agent.Proxy;
using TORBETOR.Utility;
using Unity;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.Agent
{
    public class ContainerTests : AgentTestsBase
    {
        [Fact]
        public void ResolvesTheServiceAndEveryControllerOfTheUiAndPublicApis()
        {
            Assert.NotNull(Resolve<WindowsService>());
            var controllers = new[] { typeof(StartupUiApi), typeof(StartupPublicApi) }
                .SelectMany(t => t.Assembly.GetTypes()).Where(t => typeof(ApiController).IsAssignableFrom(t)).ToList();

            Assert.Equal(7, controllers.Count);
            // Each controller must resolve to its own type.
            Assert.All(controllers, c => Assert.IsType(c, DependencyResolver.UnityContainer.Resolve(c)));
        }
    }
}
