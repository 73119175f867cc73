// Stand-in for the cloud service's storage (part of the TORBETOR cloud, not to be had here): the
// users with their passwords and accounts, each account's cloud locations and the device shadow, kept
// in one JSON file that the program rewrites after every change.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace CloudStandIn
{
    public class CloudState
    {
        /// <summary>
        /// The agent's thing name (its hardware UUID). Left empty, it is learnt from the agent's
        /// heartbeat (HardwareId) or from the thing named by its shadow topics.
        /// </summary>
        public string ThingName { get; set; }

        /// <summary>The agent's TopicPrefix setting (empty on this machine).</summary>
        public string TopicPrefix { get; set; } = "";

        public List<CloudUser> Users { get; set; } = new List<CloudUser>();

        public List<CloudAccount> Accounts { get; set; } = new List<CloudAccount>();

        /// <summary>
        /// The shadow's state: { "Desired": { … }, "Reported": { … } }, each with LinkedAccount
        /// { Id, DisplayName } and LocationStatus { LastSync }. Desired.LinkedAccount is the account
        /// the device is linked to.
        /// </summary>
        public JObject Shadow { get; set; } = new JObject();
    }

    public class CloudUser
    {
        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>Ids of the accounts this user may see and link.</summary>
        public List<string> AccountIds { get; set; } = new List<string>();
    }

    public class CloudAccount
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }

        public DateTimeOffset EndDateValidity { get; set; }

        public bool IsProperlyLicensed { get; set; }

        /// <summary>The account's cloud locations, in the shape the agent imports (Id, Name, Subfolder, Endpoints).</summary>
        public List<JObject> Locations { get; set; } = new List<JObject>();
    }
}
