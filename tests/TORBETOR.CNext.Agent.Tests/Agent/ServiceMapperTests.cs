/*
 * Checks the AutoMapper maps that ServiceMapper sets up. V0 job requests and v1 message requests
 * are flattened into a Message's indexed Fields (index, path, string value) and Hops, then mapped
 * back into responses and bus messages. Notifications go from the request to the domain, the
 * response and the bus message. Fields renders a whole flattening as one string, so it can be
 * compared in a single assert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Maps = AutoMapper.Mapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TORBETOR.CNext.Agent.Domain;
using TORBETOR.CNext.Agent.Proxy.Monitoring.v1;
using Xunit;
using BusJob = TORBETOR.CNext.Agent.BusMessage.Model.JobMonitoringMessageRequest;
using BusNotification = TORBETOR.CNext.Agent.BusMessage.Model.NotificationMonitoringMessageRequest;
using V0Request = TORBETOR.CNext.Agent.Proxy.Monitoring.v0.JobMonitoringMessageRequest;
using V0Response = TORBETOR.CNext.Agent.Proxy.Monitoring.v0.JobMonitoringMessageResponse;

namespace TORBETOR.CNext.Agent.Tests.Agent
{
    /// <summary>The maps ServiceMapper configures (once per process, by AgentTestsBase).</summary>
    public class ServiceMapperTests : AgentTestsBase
    {
        /// <summary>
        /// Each field is written as index:path=value, separated by spaces and in list order.
        /// </summary>
        private static string Fields(Message message) => string.Join(" ", message.Fields.Select(f => $"{f.Index}:{f.Path}={f.Value}"));

        [Fact]
        public void V0Request_BecomesFieldsOfATaskUnderAWorkflow_AndComesBackWithItsHops()
        {
            var created = new DateTimeOffset(2024, 5, 6, 7, 8, 9, TimeSpan.FromHours(2));
            var request = new V0Request
            {
                JobId = "j1", CorrelationKey = "k", CorrelationLabel = "l", JobType = "copy", CreationTimestamp = created,
                Progress = 12.5m, Status = JobStatus.InProgress, Metadata = new Dictionary<string, string> { ["owner"] = "me", ["a b"] = "c" }
            };

            var message = Maps.Map<V0Request, Message>(request);
            Assert.Equal((Scope.Full, "task", "workflow"), (message.Scope, message.Type, message.ParentType));
            // The fixed v0 properties take indexes 0 to 6 in this order, then each Metadata entry
            // follows as details.<key>, with a key such as "a b" kept as given. The timestamp
            // keeps its +02:00 offset in round-trip form, and the status is camel-cased.
            Assert.Equal("0:id=j1 1:correlationKey=k 2:correlationLabel=l 3:type=copy 4:creationTimestamp=2024-05-06T07:08:09.0000000+02:00 " +
                         "5:status=inProgress 6:progress=12.5 7:details.owner=me 8:details.a b=c", Fields(message));

            // The hops come from HopHelper, so the response's client application, version and
            // hostname are read from them.
            message.Hops = HopHelper.BuildV0Hops(null, "app", "1.2", "host", created);
            var response = Maps.Map<Message, V0Response>(message);
            Assert.Equal(("j1", "k", "l", "copy", created, 12.5m, JobStatus.InProgress), (response.JobId, response.CorrelationKey,
                response.CorrelationLabel, response.JobType, response.CreationTimestamp, response.Progress, response.Status));
            Assert.Equal(("app", "1.2", "host"), (response.ClientApplication, response.ClientApplicationVersion, response.ClientHostname));
            Assert.Equal(request.Metadata, response.Metadata);
            // A request with only some properties set still puts the job id first, at index 0.
            Assert.Equal("j2", Maps.Map<V0Request, Message>(new V0Request { JobId = "j2", JobType = "copy", Status = JobStatus.Waiting }).Fields[0].Value);
        }

        [Fact]
        public void V1Fields_MakeIndexedPaths_AndJTokenHelperRebuildsTheJsonWithTheStoredStrings_HopsRegroupedByName()
        {
            // The single-quoted JSON is accepted by JObject.Parse and is turned into real JSON
            // quotes further down to build the expected text.
            const string json = "{'name':'n','size':3,'at':'2024-05-06T07:08:09Z','tags':['a','b'],'source':{'ids':['1','2'],'more':['x'],'host':{'name':'h'},'a b':true,'files':[{'name':'f','at':{'x':'1'}},{'name':'g'}]}}";
            var request = new MessageRequest
            {
                Id = Guid.NewGuid(), Scope = Scope.Subset, Type = "copy", Fields = JObject.Parse(json),
                Hops = new List<HopRequest>
                {
                    new HopRequest { Name = "app", Details = new Dictionary<string, string> { ["name"] = "app", ["version"] = "1" } },
                    new HopRequest { Name = "gw", Details = new Dictionary<string, string> { ["name"] = "gw" } }
                }
            };

            var message = Maps.Map<MessageRequest, Message>(request);
            // Paths join object keys with dots and array positions with [n], numbered in document
            // order and depth first, so source.files[0].at.x (11) precedes source.files[1].name
            // (12). Every value is stored as a string: 3 stays 3, true becomes True, and the date
            // is written in round-trip form.
            Assert.Equal("0:name=n 1:size=3 2:at=2024-05-06T07:08:09.0000000Z 3:tags[0]=a 4:tags[1]=b 5:source.ids[0]=1 6:source.ids[1]=2 7:source.more[0]=x 8:source.host.name=h 9:source.a b=True " +
                "10:source.files[0].name=f 11:source.files[0].at.x=1 12:source.files[1].name=g", Fields(message));
            // Each hop detail becomes its own Hop row, carrying the hop's name and its place in
            // the trail as Index: app's two details share 0, gw's gets 1.
            Assert.Equal("app.name=app:0 app.version=1:0 gw.name=gw:1", string.Join(" ", message.Hops.Select(h => $"{h.Name}.{h.Property}={h.Value}:{h.Index}")));

            // Reversing both lists shows that the maps rebuild from Index and path, not from list
            // order.
            message.Hops.Reverse();
            message.Fields.Reverse();
            var response = Maps.Map<Message, JobMonitoringMessageResponse>(message);
            var bus = Maps.Map<Message, BusJob>(message);
            // The expected JSON is the original with the stored strings in place of the number,
            // the boolean and the date; the key order matches the original because the rebuild
            // follows the field indexes.
            var expected = json.Replace("3", "'3'").Replace("09Z", "09.0000000Z").Replace("true", "'True'").Replace('\'', '"');
            Assert.Equal((expected, expected), (response.Fields.ToString(Formatting.None), bus.Fields.ToString(Formatting.None)));
            Assert.Equal(new[] { "app", "gw" }, response.Hops.Select(h => h.Name));
            Assert.Equal(request.Hops[0].Details, bus.Hops[0].Details);
        }

        [Fact]
        public void HopsOfOneName_AtTwoPlacesInTheTrail_StayApart()
        {
            // Three hops with indexes 0, 1 and 2, with app at both ends.
            var message = new Message { Fields = new List<Field>(), Hops = new[] { "app", "gw", "app" }
                .Select((name, index) => new Hop { Name = name, Property = "name", Value = name, Index = index }).ToList() };

            // Regrouping by name keeps the two app hops apart because their indexes differ, in
            // both the response and the bus message.
            Assert.Equal(new[] { "app", "gw", "app" }, Maps.Map<Message, JobMonitoringMessageResponse>(message).Hops.Select(h => h.Name));
            Assert.Equal(new[] { "app", "gw", "app" }, Maps.Map<Message, BusJob>(message).Hops.Select(h => h.Name));
        }

        [Fact]
        public void Notification_MapsToTheDomain_TheResponseAndTheCloudMessage()
        {
            var request = new NotificationRequest
            {
                Id = Guid.NewGuid(), Type = NotificationType.Warning, Title = "t", Message = "m", SourceApplication = "app",
                CreationTime = DateTimeOffset.Now, TargetedUsers = new List<string> { "u1", "u2" }, AllowHtml = true
            };

            var notification = Maps.Map<NotificationRequest, Notification>(request);
            // AccountId is set on the domain object after mapping, and the asserts show it reaches
            // both the response and the bus message.
            notification.AccountId = "acc";
            var response = Maps.Map<Notification, NotificationResponse>(notification);
            var bus = Maps.Map<Notification, BusNotification>(notification);

            Assert.Equal((request.Id.Value, NotificationType.Warning, "t", "m", "app", request.CreationTime.Value, true, "acc"), (response.Id,
                response.NotificationType, response.Title, response.Message, response.SourceApplication, response.CreationTime, response.AllowHtml, response.AccountId));
            Assert.Equal((request.Id.Value, NotificationType.Warning, "acc"), (bus.Id, bus.Type, bus.AccountId));
            Assert.Equal(request.TargetedUsers, bus.TargetedUsers);
            // Nothing here sets AvailableActions, and the mapping leaves it null.
            Assert.Null(bus.AvailableActions);
        }
    }
}
