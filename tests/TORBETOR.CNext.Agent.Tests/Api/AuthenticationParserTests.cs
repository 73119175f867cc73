/*
 * Checks that AuthenticationParser reads a Basic Authorization header into a username and a
 * password, and which ControllerException code it raises for the headers it refuses.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using TORBETOR.CNext.Agent.Api;
using TORBETOR.Utility.Web.Model;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.Api
{
    public class AuthenticationParserTests
    {
        private static HttpRequestHeaders Headers(string scheme, string parameter)
        {
            var headers = new HttpRequestMessage().Headers;
            headers.Authorization = new AuthenticationHeaderValue(scheme, parameter);
            return headers;
        }

        /// <summary>
        /// The token is turned into ISO-8859-1 bytes and then into base64, the form a Basic header
        /// carries.
        /// </summary>
        private static string Base64(string text) => Convert.ToBase64String(Encoding.GetEncoding("iso-8859-1").GetBytes(text));

        [Theory]
        [InlineData("bob:secret", "bob", "secret")]
        [InlineData("bob:a:b", "bob", "a:b")]
        public void Parse_SplitsAtTheFirstColon(string token, string login, string password)
        {
            var user = AuthenticationParser.Parse(Headers("Basic", Base64(token)));

            Assert.Equal(login, user.Username);
            Assert.Equal(password, user.Password);
        }

        [Theory]
        [InlineData("Bearer", "Ym9iOnNlY3JldA==", "unauthorized")]
        [InlineData("Basic", "not*base64", "invalid_request")]
        [InlineData("Basic", "Ym9ic2VjcmV0", "invalid_request")]
        public void Parse_RejectsWithTheCode(string scheme, string parameter, string code)
        {
            var exception = Assert.Throws<ControllerException>(() => AuthenticationParser.Parse(Headers(scheme, parameter)));

            Assert.Equal(code, exception.Error.Code.Name);
        }
    }
}
