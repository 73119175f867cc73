/*
 * Checks the v1 monitoring validators. The message validator is built with the hop list validator,
 * which is built with the single hop validator; the notification validator is checked on its own.
 * Message builds a valid message with a 16-character type and one hop whose detail key and value
 * are at their 200 and 1024 limits, so each test breaks one rule. Errors turns a ValidationResult
 * into its messages in order, and an overload validates a message directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORBETOR.CNext.Agent.Domain;
using TORBETOR.CNext.Agent.Proxy.Monitoring.v1;
using TORBETOR.Utility.Validation;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.Proxy
{
    public class MonitoringV1ValidatorTests
    {
        /// <summary>
        /// Reported once for each field that breaks this rule, so it can appear more than once in
        /// one result.
        /// </summary>
        private const string TypeRule = "The type field must contain only letters or numbers, and must not exceed 16 characters length.";

        private static string[] Errors(ValidationResult result) => result.ErrorMessages.Select(e => e.Message).ToArray();

        /// <summary>
        /// The validators are nested by hand the way the message validator takes them, so hop
        /// errors show up in the message's own result.
        /// </summary>
        private static string[] Errors(MessageRequest message) =>
            Errors(new MessageRequestValidator(new HopRequestsValidator(new HopRequestValidator())).Validate(message));

        /// <summary>
        /// The type is 15 letters and a digit, 16 characters in all, which is the longest valid
        /// type.
        /// </summary>
        private static MessageRequest Message() => new MessageRequest
        {
            Id = Guid.NewGuid(), Scope = Scope.Full, Type = new string('a', 15) + "9", Fields = new JObject(), Hops = new List<HopRequest> { Hop("app") }
        };

        /// <summary>
        /// One detail with a 200-character key and a 1024-character value, both at their maximum.
        /// </summary>
        private static HopRequest Hop(string name) =>
            new HopRequest { Name = name, Details = new Dictionary<string, string> { [new string('k', 200)] = new string('v', 1024) } };

        [Fact]
        public void MessageAtTheLimitsPasses_NullIsInvalidJson()
        {
            Assert.Empty(Errors(Message()));
            // The cast picks the MessageRequest overload of Errors, since a bare null would be
            // ambiguous with the ValidationResult one.
            Assert.Equal(new[] { "Invalid JSON." }, Errors((MessageRequest)null));
        }

        [Fact]
        public void RequiredFields_ParentTypeOnlyWithAParentId()
        {
            // An empty message misses Id, Type, Scope and Fields but gives no error for Hops, so a
            // null hop list is allowed.
            Assert.Equal(new[]
            {
                "You must specify a Id.", "You must specify a Type.", "You must specify either Scope from Full, Subset, FineGrained.", "You must specify a Fields."
            }, Errors(new MessageRequest()));

            var message = Message();
            // A ParentId without a ParentType is the only error.
            message.ParentId = Guid.NewGuid();
            Assert.Equal(new[] { "You must specify a ParentType." }, Errors(message));
        }

        [Fact]
        public void TypesAreShortLowercaseLettersOrDigits_AndHopsAreChecked()
        {
            var message = Message();
            // A 17-character type gives both the length message and the type rule. ParentType
            // "ab-c" breaks the type rule, and a second hop named app breaks uniqueness.
            message.Type = new string('A', 17);
            message.ParentType = "ab-c";
            message.Hops.Add(Hop("app"));
            Assert.Equal(new[] { "Type must be between 1 and 16 characters.", TypeRule, TypeRule, "Hop name must be unique." }, Errors(message));
        }

        [Fact]
        public void HopNamesAreUniqueOnce_NoHopsPass()
        {
            // A null hop list is valid. Four hops with two repeated names still give a single
            // uniqueness error.
            var validator = new HopRequestsValidator(new HopRequestValidator());
            Assert.Empty(Errors(validator.Validate(null)));
            Assert.Equal(new[] { "Hop name must be unique." }, Errors(validator.Validate(new List<HopRequest> { Hop("a"), Hop("b"), Hop("a"), Hop("b") })));
        }

        [Fact]
        public void HopNameAndDetailRules()
        {
            var validator = new HopRequestValidator();
            // The reserved name and the missing details each give one error, and an empty details
            // dictionary counts as missing, just like null.
            Assert.Equal(new[] { "The name cnxta is reserved.", "A hop detail cannot be null or empty." }, Errors(validator.Validate(new HopRequest { Name = "cnxta" })));
            Assert.Equal(new[] { "A hop name must not contains '.'.", "A hop detail cannot be null or empty." },
                Errors(validator.Validate(new HopRequest { Name = "a.b", Details = new Dictionary<string, string>() })));

            var longKey = new string('k', 201);
            var longValue = new string('v', 1025);
            // Five detail entries, each breaking one rule, with the long key and value quoted in
            // full in their messages. The single-space value is reported under the length rule, so
            // a blank value is judged empty rather than by its raw length.
            var details = new Dictionary<string, string> { [" "] = "v", ["a.b"] = "v", [longKey] = "v", ["blank"] = " ", ["long"] = longValue };
            Assert.Equal(new[]
            {
                "You must specify a hop details key.", "A hop detail key must not contains '.'.", $"Hop detail key '{longKey}' must be between 1 and 200 characters.",
                "Hop detail value ' ' must be between 1 and 1024 characters.", $"Hop detail value '{longValue}' must be between 1 and 1024 characters."
            }, Errors(validator.Validate(new HopRequest { Name = "app", Details = details })));
        }

        [Fact]
        public void NotificationRequiredFields()
        {
            var validator = new NotificationRequestValidator();
            Assert.Equal(new[] { "Invalid JSON." }, Errors(validator.Validate(null)));
            // A whitespace title and DateTimeOffset.MinValue both count as missing, and a Type
            // left at its default is reported as missing too.
            Assert.Equal(new[]
            {
                "You must specify a Id.", "You must specify a Type.", "You must specify a Title.", "You must specify a Message.",
                "You must specify a CreationTime.", "You must specify a SourceApplication."
            }, Errors(validator.Validate(new NotificationRequest { Title = " ", CreationTime = DateTimeOffset.MinValue })));
            Assert.Empty(Errors(validator.Validate(new NotificationRequest
            {
                Id = Guid.NewGuid(), Type = NotificationType.Info, Title = "t", Message = "m", CreationTime = DateTimeOffset.Now, SourceApplication = "a"
            })));
        }
    }
}
