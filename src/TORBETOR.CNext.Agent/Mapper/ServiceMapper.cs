/*
 * Registers AutoMapper's global configuration for translating between API, proxy, bus-message and
 * domain models for venues, accounts, job-monitoring messages, status details and notifications.
 * Most maps are direct or rename one member, but monitoring messages are flattened into domain
 * form. JSON fields become a list of path/value entries numbered by AddIndex, and hops become one
 * entry per hop property tagged with the hop's position. The reverse maps rebuild JSON and grouped
 * hops by ordering on those indexes. The v0 proxy maps carry fixed job members as named fields,
 * with free-form metadata stored under a "details." path prefix.
 */
using AutoMapper;
using TORBETOR.CNext.Agent.Api.Cloud;
using TORBETOR.CNext.Agent.Domain;
using TORBETOR.CNext.Agent.Proxy.Monitoring.v1;
using TORBETOR.CNext.Agent.Proxy.Venue;
using TORBETOR.Common.TransferService.Client.Common;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TORBETOR.CNext.Agent.Mapper
{
    public class ServiceMapper : IServiceMapper
    {
        public void Configure()
        {
            // Initialize sets the static Mapper configuration, so every map used elsewhere through
            // the static Mapper must be declared inside this one call.
            AutoMapper.Mapper.Initialize(cfg =>
            {
                // With this set, a null source collection maps to null instead of being replaced
                // by an empty collection.
                cfg.AllowNullCollections = true;

                #region ApiVenueRequest & ApiVenueResponse & ProxyVenueResponse -> DomainVenue
                // The domain venue calls its account Account while the API and proxy venue models
                // call it LinkedAccount, so each direction renames that member explicitly.
                cfg.CreateMap<Domain.Venue, Api.Venue.VenueRequest>()
                    .ForMember(dest => dest.LinkedAccount, opt => opt.MapFrom(src => src.Account));
                cfg.CreateMap<Domain.Venue, Api.Venue.VenueResponse>()
                    .ForMember(dest => dest.LinkedAccount, opt => opt.MapFrom(src => src.Account));
                cfg.CreateMap<Domain.Venue, Proxy.Venue.VenueResponse>()
                    .ForMember(dest => dest.LinkedAccount, opt => opt.MapFrom(src => src.Account));
                cfg.CreateMap<Api.Venue.VenueRequest, Domain.Venue>()
                    .ForMember(dest => dest.Account, opt => opt.MapFrom(src => src.LinkedAccount));
                #endregion

                #region ApiAccountResponse & ProxyAccountResponse -> DomainAccount
                cfg.CreateMap<Domain.Account, Api.Cloud.AccountResponse>();
                cfg.CreateMap<Api.Cloud.AccountResponse, Domain.Account>();
                cfg.CreateMap<Domain.Account, BusMessage.Model.AccountResponse>();
                cfg.CreateMap<Api.Cloud.AccountResponse, BusMessage.Model.AccountResponse>();
                #endregion

                #region Message Mapping

                // Fields are flattened to path/value entries and numbered in JSON order so
                // ConvertFieldsToJToken can later rebuild them in the same order.
                cfg.CreateMap<MessageRequest, Message>()
                    .ForMember(
                        dest => dest.Fields,
                        x => x.MapFrom(src => AddIndex(ConvertJTokenToFields(src.Fields))))
                    .ForMember(
                        dest => dest.Hops,
                        x => x.MapFrom(src => MapHops(src.Hops)));

                // The v1 response receives an account object holding only the message's AccountId,
                // and its JobType comes from the domain Type.
                cfg.CreateMap<Domain.Message, JobMonitoringMessageResponse>()
                  .ForMember(
                      dest => dest.Fields,
                      x => x.MapFrom(src => ConvertFieldsToJToken(src.Fields)))
                    .ForMember(
                        dest => dest.Hops,
                        opt => opt.MapFrom(src => BuildHopsResponseForV1(src.Hops)))
                    .ForMember(
                        dest => dest.Account,
                        x => x.MapFrom(src => new Proxy.Monitoring.v1.AccountResponse { Id = src.AccountId }))
                    .ForMember(dest => dest.JobType, opt => opt.MapFrom(src => src.Type));


                cfg.CreateMap<Domain.Message, BusMessage.Model.JobMonitoringMessageRequest>()
                    .ForMember(
                        dest => dest.Fields,
                        x => x.MapFrom(src => ConvertFieldsToJToken(src.Fields)))
                    .ForMember(
                        dest => dest.Hops,
                        opt => opt.MapFrom(src => BuildHopsResponseForBusMessage(src.Hops)));



                // A v0 request has no scope or type of its own, so every such message is fixed as
                // a full-scope "task" whose parent type is "workflow".
                cfg.CreateMap<Proxy.Monitoring.v0.JobMonitoringMessageRequest, Domain.Message>()
                    .ForMember(
                        dest => dest.Fields,
                        opt => opt.MapFrom(src => AddIndex(MapV0MessageRequestToFields(src))))
                    .ForMember(dest => dest.Scope, opt => opt.MapFrom(src => Scope.Full))
                    .ForMember(dest => dest.Type, opt => opt.MapFrom(src => "task"))
                    .ForMember(dest => dest.ParentType, opt => opt.MapFrom(src => "workflow"));
                // Each job member is read back from the field stored under the path that
                // MapV0MessageRequestToFields wrote; GetValueFromFieldForV0 throws when a
                // requested path is absent. Client values come from the first hop's name.
                cfg.CreateMap<Domain.Message, Proxy.Monitoring.v0.JobMonitoringMessageResponse>()
                    .ForMember(dest => dest.Metadata, x => x.MapFrom(src => MapFieldsToV0Metadata(src.Fields)))
                    .ForMember(dest => dest.JobId, x => x.MapFrom(src => GetValueFromFieldForV0<string>(src.Fields, "id")))
                    .ForMember(dest => dest.CorrelationKey,x => x.MapFrom(src => GetValueFromFieldForV0<string>(src.Fields, "correlationKey")))
                    .ForMember(dest => dest.CorrelationLabel,x => x.MapFrom(src => GetValueFromFieldForV0<string>(src.Fields, "correlationLabel")))
                    .ForMember(dest => dest.JobType,x => x.MapFrom(src => GetValueFromFieldForV0<string>(src.Fields, "type")))
                    .ForMember(dest => dest.CreationTimestamp,x => x.MapFrom(src => GetValueFromFieldForV0<System.DateTimeOffset>(src.Fields, "creationTimestamp")))
                    .ForMember(dest => dest.Progress,x => x.MapFrom(src => GetValueFromFieldForV0<decimal>(src.Fields, "progress")))
                    .ForMember(dest => dest.Status,x => x.MapFrom(src => GetValueFromFieldForV0<JobStatus>(src.Fields, "status")))
                    .ForMember(dest => dest.ClientApplication, x => x.MapFrom(src => GetNameFromHopsForV0(src.Hops)))
                    .ForMember(dest => dest.ClientApplicationVersion, x => x.MapFrom(src => GetValueFromHopsForV0(src.Hops, "version")))
                    .ForMember(dest => dest.ClientHostname, x => x.MapFrom(src => GetValueFromHopsForV0(src.Hops, "hostname")));
                #endregion

                #region Status detail mapping
                cfg.CreateMap<StatusDetail, Utility.Web.Model.StatusDetail>();
                #endregion

                #region Notification Message mapping

                cfg.CreateMap<NotificationRequest, Notification>();
                // Only the type member needs an explicit rule because the response calls it
                // NotificationType.
                cfg.CreateMap<Notification, NotificationResponse>()
                    .ForMember(dest => dest.NotificationType, opt => opt.MapFrom(src => src.Type));

                cfg.CreateMap<Notification, BusMessage.Model.NotificationMonitoringMessageRequest>();

                #endregion

            });

        }

        /// <summary>
        /// Turns the fixed v0 members into named fields. Values are strings, so the timestamp is
        /// written in round-trip "O" format and progress in invariant culture, for example 0.5
        /// becomes "0.5" and never "0,5".
        /// </summary>
        private static List<Field> MapV0MessageRequestToFields(Proxy.Monitoring.v0.JobMonitoringMessageRequest jobMonitoringMessageRequest)
        {
            var fields = new List<Field>
            {
                new Field {Path = "id", Value = jobMonitoringMessageRequest.JobId},
                new Field
                    {Path = "correlationKey", Value = jobMonitoringMessageRequest.CorrelationKey},
                new Field
                    {Path = "correlationLabel", Value = jobMonitoringMessageRequest.CorrelationLabel},
                new Field() {Path = "type", Value = jobMonitoringMessageRequest.JobType},
                new Field
                {
                    Path = "creationTimestamp",
                    Value = jobMonitoringMessageRequest.CreationTimestamp
                                ?.ToString("O") ?? System.DateTimeOffset.MinValue.ToString("O")
                },
                new Field() {Path = "status", Value = ToCamelCase(jobMonitoringMessageRequest.Status.ToString()) },

            };


            if (jobMonitoringMessageRequest.Progress != null)
            {
                fields.Add(new Field { Path = "progress", Value = jobMonitoringMessageRequest.Progress.Value.ToString(CultureInfo.InvariantCulture) });
            }
            
            // Each metadata pair becomes a field under "details.", for example owner=x becomes
            // path "details.owner"; MapFieldsToV0Metadata strips that prefix again. Null metadata
            // adds nothing.
            fields.AddRange((jobMonitoringMessageRequest.Metadata ?? new Dictionary<string, string>()).Select(metadata => new Field() { Path = "details." + metadata.Key, Value = metadata.Value }).ToList());

            return fields;
        }

        /// <summary>
        /// Lowercases only the first character, so "Running" becomes "running"; the input must be
        /// non-empty or Substring throws.
        /// </summary>
        private static string ToCamelCase(string pascalCase)
        {
            return pascalCase.Substring(0, 1).ToLowerInvariant() + pascalCase.Substring(1);
        }

        /// <summary>
        /// Uses the first hop's name and returns that hop's value for the property. If the name
        /// occurs at several positions, the earliest match in collection order wins, and a missing
        /// property throws.
        /// </summary>
        private static string GetValueFromHopsForV0(IReadOnlyCollection<Hop> hops, string property)
        {
            var name = GetNameFromHopsForV0(hops);
            return hops.First(h => h.Name == name && h.Property == property).Value;
        }

        private static string GetNameFromHopsForV0(IEnumerable<Hop> hops)
        {
            return hops.First().Name;
        }

        /// <summary>
        /// Finds the first field with the path and converts its string: enums are parsed ignoring
        /// case, DateTimeOffset is parsed directly, and other types go through Convert.ChangeType
        /// with invariant culture, so "0.5" becomes 0.5m.
        /// </summary>
        private static T GetValueFromFieldForV0<T>(IEnumerable<Field> fields, string path)
        {
            var value = fields.First(x => x.Path == path).Value;
            if (typeof(T).IsEnum)
            {
                return (T)System.Enum.Parse(typeof(T), value, true);

            }

            if(typeof(T) == typeof(System.DateTimeOffset))
            {
                return (T)(object) System.DateTimeOffset.Parse(value);
            }
            
            return (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        private static Dictionary<string, string> MapFieldsToV0Metadata(IEnumerable<Field> fields)
        {
            const string detailsPrefix = "details.";
            // Only "details." fields are kept, keyed by the rest of the path: "details.owner"
            // becomes key "owner". Two fields with the same path would make ToDictionary throw.
            return fields.Where(field => field.Path.StartsWith(detailsPrefix)).ToDictionary(field => field.Path.Substring(detailsPrefix.Length), field => field.Value);
        }


        /// <summary>
        /// Expands each hop request into one Hop per detail entry, all sharing the request's
        /// position. For example, requests a{version,hostname} and b{version} give a/version/0,
        /// a/hostname/0 and b/version/1.
        /// </summary>
        private static List<Hop> MapHops(IEnumerable<HopRequest> hopsRequest)
        {
            var hops = new List<Hop>();
            var index = 0;

            foreach (var hopRequest in hopsRequest)
            {
                hops.AddRange(hopRequest.Details.Select(hopRequestDetails => new Hop
                {
                    Name = hopRequest.Name,
                    Property = hopRequestDetails.Key,
                    Value = hopRequestDetails.Value,
                    Index = index
                }));
                // The index advances once per hop request, not per detail, so a request with no
                // details still uses up a position.
                index++;
            }

            return hops;
        }

        /// <summary>
        /// Hops are regrouped by Index and Name after ordering by Index, so groups appear in trail
        /// order and two hops with the same name at different positions stay apart.
        /// </summary>
        private static List<HopRequest> BuildHopsResponseForV1(IEnumerable<Hop> hops)
        {
            // Within one group, each property must be unique or ToDictionary throws.
            return hops.OrderBy(x => x.Index).GroupBy(x => new { x.Index, x.Name }).Select(hopsByName => new HopRequest
            {
                Name = hopsByName.Key.Name,
                Details = hopsByName.ToDictionary(hop => hop.Property, hop => hop.Value)
            }).ToList();
        }

        /// <summary>
        /// Rebuilds grouped hops for the bus message in the same way as BuildHopsResponseForV1, one
        /// entry per position and name.
        /// </summary>
        private static List<BusMessage.Model.Hop> BuildHopsResponseForBusMessage(IEnumerable<Hop> hops)
        {
            return hops.OrderBy(x => x.Index).GroupBy(x => new { x.Index, x.Name }).Select(hopsByName =>
              new BusMessage.Model.Hop
              {
                  Name = hopsByName.Key.Name,
                  Details = hopsByName.ToDictionary(hop => hop.Property, hop => hop.Value)
              }).ToList();
        }

        /// <summary>
        /// Walks the token's children depth-first and yields one field per leaf value, using the
        /// leaf's JSON path. For example {"a":{"b":1},"t":[1,2]} yields a.b=1, t[0]=1 and t[1]=2.
        /// It is lazy, so nothing is read until the result is enumerated.
        /// </summary>
        private static IEnumerable<Domain.Field> ConvertJTokenToFields(JToken fields)
        {
            foreach (var child in fields.Children())
            {
                // For a property, First is its value; an array value is walked item by item, so
                // its leaves carry indexed paths such as "t[0]".
                if (child.First.GetType() == typeof(JArray))
                {
                    foreach (var childArrayItem in child.First.Children())
                    {
                        if (childArrayItem.GetType() == typeof(JValue))
                        {
                            yield return new Domain.Field
                            {
                                Value = ToString((JValue)childArrayItem),
                                Path = GetNormalizedPath(childArrayItem.Path)
                            };
                        }
                        else
                        {
                            // Object items inside an array are recursed into, so their leaves get
                            // paths such as "t[0].x".
                            foreach (var field in ConvertJTokenToFields(childArrayItem))
                            {
                                yield return field;
                            }
                        }
                    }
                }
                else
                {
                    // A JValue is a leaf; an empty object has no leaves, so it gives no field.
                    if (child.First is JValue)
                    {
                        yield return new Domain.Field
                        {
                            Value = ToString((JValue)child.First),
                            Path = GetNormalizedPath(child.Path)
                        };
                    }
                    else
                    {
                        foreach (var field in ConvertJTokenToFields(child.First))
                        {
                            yield return field;
                        }
                    }
                }
            }
        }

        private static string ToString(JValue child)
        {
            // Dates are written in round-trip "O" format and other values in invariant culture, so
            // 1.5 stays "1.5" whatever the current culture is.
            return child.Type == JTokenType.Date ? child.ToString("O") : child.ToString(CultureInfo.InvariantCulture);
        }

        private static string GetNormalizedPath(string jTokenPath)
        {
            // Bracketed property names from Json.NET paths are turned into dot notation: "['my
            // key'].x" becomes ".my key.x" and then "my key.x" after the leading dot is trimmed.
            // Array paths such as "t[0]" have no "['" and are left unchanged.
            return jTokenPath.Contains("['") && jTokenPath.Contains("']") ? jTokenPath.Replace("['", ".").Replace("']", "").TrimStart('.') : jTokenPath;

        }

        private static JToken ConvertFieldsToJToken(IEnumerable<Field> fields)
        {
            JObject jObject = new JObject();

            // Ordering by Index restores the sequence AddIndex assigned, so properties are added
            // in the order they were read.
            var orderedFields = fields.OrderBy(m => m.Index);
            foreach (var field in orderedFields)
            {
                JTokenHelper.AddPropertyWithJTokenValue(jObject, field.Path, field.Value);
            }

            return jObject;
        }

        /// <summary>
        /// Numbers the fields 0, 1, 2 in sequence order by setting Index on the same Field objects
        /// it returns. Because Select is lazy, the indexes are only assigned when the result is
        /// enumerated.
        /// </summary>
        private static IEnumerable<Field> AddIndex(IEnumerable<Field> fields)
        {
            return fields.Select((f, i) =>
            {
                f.Index = i;
                return f;
            });
        }



    }
}
