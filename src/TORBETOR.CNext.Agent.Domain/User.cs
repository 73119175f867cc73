/*
 * Immutable username and password pair, serialized to JSON under the lowercase names username and
 * password. Both values are set only through the constructor.
 */
using Newtonsoft.Json;

namespace TORBETOR.CNext.Agent.Domain
{
    public class User
    {
        public User(string username, string password)
        {
            Username = username;
            Password = password;
        }

        [JsonProperty("username")]
        public string Username { get; }

        [JsonProperty("password")]
        public string Password { get; }
    }
}
