// Stand-in for the TORBETOR cloud service that answers the agent (AWS IoT thing shadow and the cloud
// back end, not to be had here): a console program on the MQTT broker (mosquitto, stubs/mosquitto). It
// answers the agent's account, link, unlink and location requests from its state file (users and
// passwords, accounts, cloud locations, the shadow), answers shadow get and update on the accepted
// topics, prints every message it receives, and on typed commands publishes a desired-shadow change
// (rename, unlink, new location sync date) or an actions message.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Protocol;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudStandIn
{
    /// <summary>
    /// Plays the cloud side of the agent's MQTT traffic. Broker messages and typed console commands
    /// both run under the one Lock, so they never interleave. Requests are answered from the
    /// CloudState read at start. A change to the desired link or sync date only sets
    /// _desiredChanged; PublishDesiredIfChanged runs after each reply or command, saves the state
    /// file and publishes the whole desired section once.
    /// </summary>
    public static class Program
    {
        private const StringComparison IgnoreCase = StringComparison.OrdinalIgnoreCase;

        private const string Help =
            "Commands: rename <display name> | unlink | sync | action <application> <proxy hostname> <action> <job id>[,<job id>…] [<hostname>] | quit";

        /// <summary>Messages and console commands are handled one at a time.</summary>
        private static readonly object Lock = new object();

        private static IMqttClient _client;
        private static CloudState _state;
        private static string _statePath;
        private static bool _desiredChanged;

        /// <summary>
        /// Arguments: [state file, default cloud-state.json beside the program] [broker WebSocket URL,
        /// default ws://localhost:9001/mqtt].
        /// </summary>
        public static void Main(string[] args)
        {
            _statePath = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cloud-state.json");
            var broker = args.Length > 1 ? args[1] : "ws://localhost:9001/mqtt";
            _state = JsonConvert.DeserializeObject<CloudState>(File.ReadAllText(_statePath));

            _client = new MqttFactory().CreateMqttClient();
            _client.ApplicationMessageReceived += (sender, e) =>
                Receive(e.ApplicationMessage.Topic, Encoding.UTF8.GetString(e.ApplicationMessage.Payload));
            _client.ConnectAsync(new MqttClientOptionsBuilder().WithClientId("cloud-stand-in-" + Guid.NewGuid().ToString("N"))
                .WithWebSocketServer(broker).Build()).Wait();
            // The agent sends on topics without its thing name; it asks for its shadow under it.
            var prefix = _state.TopicPrefix + "torbetor/";
            foreach (var topic in new[] { prefix + "devices/accounts/+", prefix + "devices/locations/+", prefix + "devices/heartbeat/+",
                prefix + "monitoring/+", "$aws/things/+/shadow/get", "$aws/things/+/shadow/update" })
            {
                _client.SubscribeAsync(topic, MqttQualityOfServiceLevel.AtLeastOnce).Wait();
            }
            Console.WriteLine($"Cloud stand-in on {broker}, state {_statePath}, thing '{_state.ThingName}'.");
            Console.WriteLine(Help);

            string line;
            while ((line = Console.ReadLine()) != "quit")
            {
                if (line == null)
                {
                    // No console (stdin closed): keep answering until stopped.
                    Thread.Sleep(Timeout.Infinite);
                }
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                lock (Lock)
                {
                    try
                    {
                        Command(words[0], words.Skip(1).ToArray());
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Command failed: " + e.Message);
                    }
                }
            }
            _client.DisconnectAsync().Wait();
        }

        private static void Command(string command, string[] args)
        {
            switch (command)
            {
                case "rename":
                    var account = LinkedAccount() ?? throw new InvalidOperationException("The device is linked to no account.");
                    account.DisplayName = string.Join(" ", args);
                    SetLinkedAccount(account);
                    break;
                case "unlink":
                    SetLinkedAccount(null);
                    break;
                case "sync":
                    Desired["LocationStatus"] = new JObject { ["LastSync"] = DateTimeOffset.Now };
                    _desiredChanged = true;
                    break;
                case "action":
                    Publish(DeviceTopic("actions"), new JObject
                    {
                        ["@type"] = "actions",
                        ["@id"] = Guid.NewGuid().ToString(),
                        ["ApplicationName"] = args[0],
                        ["ProxyHostname"] = args[1],
                        ["Action"] = args[2],
                        ["Actions"] = new JArray(args[3].Split(',').Select(job =>
                            new JObject { ["JobId"] = job, ["Hostname"] = args.Length > 4 ? args[4] : args[1] }))
                    });
                    break;
                default:
                    Console.WriteLine(Help);
                    break;
            }
            PublishDesiredIfChanged();
        }

        private static void Receive(string topic, string payload)
        {
            lock (Lock)
            {
                Console.WriteLine($"{DateTime.Now:HH:mm:ss} <- {topic}: {payload}");
                try
                {
                    if (topic.StartsWith("$aws/things/", StringComparison.Ordinal))
                    {
                        AnswerShadow(topic, payload);
                    }
                    else
                    {
                        AnswerRequest(JObject.Parse(payload));
                    }
                    PublishDesiredIfChanged();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Cannot answer: " + e.Message);
                }
            }
        }

        /// <summary>
        /// $aws/things/{thing}/shadow/get gives the whole stored state on get/accepted; an update is
        /// merged into it (a null member deletes, as the IoT shadow does) and echoed on update/accepted.
        /// </summary>
        private static void AnswerShadow(string topic, string payload)
        {
            var thing = topic.Split('/')[2];
            Learn(thing);
            var shadowTopic = $"$aws/things/{thing}/shadow/";
            if (topic.EndsWith("/get", StringComparison.Ordinal))
            {
                // Answers on get/accepted with the stored state even when nothing is stored. The
                // AWS IoT shadow service instead answers get/rejected when a thing has no shadow,
                // and adds version, metadata and timestamp to its accepted replies.
                Publish(shadowTopic + "get/accepted", new JObject { ["State"] = _state.Shadow.DeepClone() });
                return;
            }
            var state = (JObject)JObject.Parse(payload).GetValue("State", IgnoreCase);
            Merge(_state.Shadow, state);
            Save();
            // Only the patch is echoed. AWS IoT also adds version, metadata and timestamp here,
            // publishes update/documents and, where desired and reported differ, update/delta, and
            // sends a malformed update to update/rejected; this stub only prints an error.
            Publish(shadowTopic + "update/accepted", new JObject { ["State"] = state });
        }

        private static void AnswerRequest(JObject request)
        {
            var type = Text(request, "@type");
            string replyTopic;
            JObject reply;
            switch (type)
            {
                case "heartbeatRequest":
                    Learn(Text(request, "HardwareId"));
                    return;
                case "accountRequest":
                    replyTopic = "accounts";
                    reply = Answer(type, request);
                    break;
                case "linkRequest":
                case "unlinkRequest":
                    replyTopic = "link";
                    reply = Answer(type, request);
                    break;
                case "getLocationsRequest":
                case "getLocationIdsRequest":
                case "putLocationsRequest":
                    replyTopic = "locations";
                    reply = Answer(type, request);
                    break;
                default:
                    // Monitoring batches are only printed.
                    return;
            }
            reply["@id"] = Guid.NewGuid().ToString();
            reply["@requestId"] = Text(request, "@id");
            Publish(DeviceTopic(replyTopic), reply);
        }

        /// <summary>
        /// The reply to one request; requests that carry credentials get an error reply when they are
        /// wrong, and every request gets one when it names an account the user or device does not have.
        /// </summary>
        private static JObject Answer(string type, JObject request)
        {
            var user = _state.Users.FirstOrDefault(u => u.Username == Text(request, "Username") && u.Password == Text(request, "Password"));
            if (user == null && type != "getLocationsRequest" && type != "getLocationIdsRequest")
            {
                return Error("Wrong username or password", 401);
            }
            var linked = LinkedAccount();
            switch (type)
            {
                case "accountRequest":
                    return Reply("accountResponse", "Accounts", new JArray(_state.Accounts.Where(a => user.AccountIds.Contains(a.Id)).Select(AccountJson)));
                case "linkRequest":
                    var id = Text(request, "AccountId");
                    var account = user.AccountIds.Contains(id) ? _state.Accounts.FirstOrDefault(a => a.Id == id) : null;
                    if (account == null)
                    {
                        return Error($"Unknown account '{id}'", 404);
                    }
                    SetLinkedAccount(account);
                    return Reply("linkResponse", "Account", AccountJson(account));
                case "unlinkRequest":
                    if (linked != null && !user.AccountIds.Contains(linked.Id))
                    {
                        return Error($"Unknown account '{linked.Id}'", 404);
                    }
                    SetLinkedAccount(null);
                    return Reply("unlinkResponse", "Linked", false);
            }
            if (linked == null || user != null && !user.AccountIds.Contains(linked.Id))
            {
                return Error("The device is not linked to an account of this user", 404);
            }
            switch (type)
            {
                case "getLocationsRequest":
                    return Reply("getLocationsResponse", "Items", new JArray(linked.Locations));
                case "getLocationIdsRequest":
                    return Reply("getLocationsIdResponse", "LocationIds", new JArray(linked.Locations.Select(l => Text(l, "Id"))));
                default:
                    foreach (JObject location in (JArray)request.GetValue("Locations", IgnoreCase) ?? new JArray())
                    {
                        // The credentials travel with the location but are the user's: not kept.
                        location.Remove("Username");
                        location.Remove("Password");
                        linked.Locations.RemoveAll(l => Text(l, "Id") == Text(location, "Id"));
                        linked.Locations.Add(location);
                    }
                    Save();
                    return Reply("putLocationsResponse", null, null);
            }
        }

        private static JObject Reply(string type, string member, JToken value)
        {
            var reply = new JObject { ["@type"] = type };
            if (member != null)
            {
                reply[member] = value;
            }
            return reply;
        }

        private static JObject Error(string message, int errorCode) =>
            new JObject { ["@type"] = "error", ["Message"] = message, ["ErrorCode"] = errorCode };

        private static JObject AccountJson(CloudAccount account) => new JObject
        {
            ["id"] = account.Id,
            ["DisplayName"] = account.DisplayName,
            ["EndDateValidity"] = account.EndDateValidity,
            ["IsProperlyLicensed"] = account.IsProperlyLicensed
        };

        private static JObject Desired =>
            _state.Shadow["Desired"] as JObject ?? (JObject)(_state.Shadow["Desired"] = new JObject());

        private static CloudAccount LinkedAccount()
        {
            var id = Text(Desired["LinkedAccount"] as JObject, "Id");
            return _state.Accounts.FirstOrDefault(a => a.Id == id);
        }

        /// <summary>The link is the desired linked account; null unlinks.</summary>
        private static void SetLinkedAccount(CloudAccount account)
        {
            Desired["LinkedAccount"] = account == null
                ? (JToken)JValue.CreateNull()
                : new JObject { ["Id"] = account.Id, ["DisplayName"] = account.DisplayName };
            _desiredChanged = true;
        }

        /// <summary>
        /// After the reply: the whole desired section, as the agent unlinks on a desired change
        /// without a linked account.
        /// </summary>
        private static void PublishDesiredIfChanged()
        {
            if (!_desiredChanged)
            {
                return;
            }
            _desiredChanged = false;
            Save();
            Publish($"$aws/things/{Thing()}/shadow/update/accepted",
                new JObject { ["State"] = new JObject { ["Desired"] = Desired.DeepClone() } });
        }

        private static void Merge(JObject target, JObject patch)
        {
            foreach (var member in patch.Properties())
            {
                // Names match without regard to case here, while keys in an AWS IoT shadow
                // document are case-sensitive.
                var existing = target.Properties().FirstOrDefault(p => string.Equals(p.Name, member.Name, IgnoreCase));
                if (member.Value.Type == JTokenType.Null)
                {
                    existing?.Remove();
                }
                else if (member.Value is JObject value && existing?.Value is JObject stored)
                {
                    Merge(stored, value);
                }
                else
                {
                    existing?.Remove();
                    target[member.Name] = member.Value.DeepClone();
                }
            }
        }

        private static void Learn(string thing)
        {
            if (string.IsNullOrEmpty(_state.ThingName) && !string.IsNullOrEmpty(thing))
            {
                _state.ThingName = thing;
                Console.WriteLine($"Thing '{thing}'");
                Save();
            }
        }

        private static string Thing() => string.IsNullOrEmpty(_state.ThingName)
            ? throw new InvalidOperationException("No agent seen yet: set ThingName in the state file or wait for its heartbeat.")
            : _state.ThingName;

        private static string DeviceTopic(string name) => $"{_state.TopicPrefix}torbetor/devices/{Thing()}/{name}";

        private static string Text(JObject message, string member) => (string)message?.GetValue(member, IgnoreCase);

        private static void Publish(string topic, JObject message)
        {
            var payload = message.ToString(Formatting.None);
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} -> {topic}: {payload}");
            _client.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(payload).WithAtLeastOnceQoS().Build()).Wait();
        }

        private static void Save() => File.WriteAllText(_statePath, JsonConvert.SerializeObject(_state, Formatting.Indented));
    }
}
