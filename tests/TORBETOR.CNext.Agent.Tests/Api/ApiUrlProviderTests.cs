/*
 * Checks that ApiUrlProvider builds http on port 80 or https on 443 from
 * Parameters.UseSecureProtocol, with localhost in the UI URLs and + in the listener URLs, and that
 * BuildUrl's own flag overrides that setting.
 */
using TORBETOR.CNext.Agent.Api;
using TORBETOR.CNext.Agent.DataLayer;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.Api
{
    public class ApiUrlProviderTests
    {
        [Fact]
        public void Urls_FollowTheSecureProtocolSetting_UnlessOverridden()
        {
            var parameters = new Parameters(null, Fake.Log());
            var provider = new ApiUrlProvider(parameters);

            Assert.Equal("http://localhost:80/c-next", provider.GetUiUrl());
            Assert.Equal("http://+:80/api/c-next/monitoring", provider.GetMonitoringApiUrl());
            Assert.Equal("https://h:443", provider.BuildUrl("h", null, true));

            parameters.UseSecureProtocol = true;
            Assert.Equal("https://localhost:443/api/c-next/ui", provider.GetUiApiUrl());
            Assert.Equal("https://+:443/api/c-next/proxy", provider.GetProxyApiUrl());
            Assert.Equal("http://h:80/x", provider.BuildUrl("h", "x", false));
        }
    }
}
