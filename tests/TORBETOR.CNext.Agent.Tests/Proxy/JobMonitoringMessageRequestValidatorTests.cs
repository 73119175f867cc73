/*
 * Checks the v0 job monitoring validator by validating requests and comparing the error messages,
 * in order, with expected arrays. Job builds a request with every length-limited field at its
 * maximum, so each test changes one thing and the errors come only from that change. Errors runs a
 * fresh validator and keeps just the message texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORBETOR.CNext.Agent.Domain;
using TORBETOR.CNext.Agent.Proxy.Monitoring.v0;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.Proxy
{
    public class JobMonitoringMessageRequestValidatorTests
    {
        /// <summary>
        /// Every field at its longest allowed value, progress at its upper bound.
        /// </summary>
        private static JobMonitoringMessageRequest Job() => new JobMonitoringMessageRequest
        {
            JobId = new string('i', 200), JobType = "Render" + new string('2', 58), CreationTimestamp = DateTimeOffset.Now,
            Progress = 1, Status = JobStatus.InProgress, CorrelationKey = new string('k', 200), CorrelationLabel = new string('l', 1024),
            ClientApplication = new string('a', 1024), ClientApplicationVersion = new string('v', 1024), ClientHostname = new string('h', 1024),
            Metadata = new Dictionary<string, string> { [new string('m', 200)] = new string('x', 1024), ["empty"] = null }
        };

        /// <summary>
        /// The order of the returned messages matters, because the expected arrays follow the
        /// validator's order of fields.
        /// </summary>
        private static string[] Errors(JobMonitoringMessageRequest job) =>
            new JobMonitoringMessageRequestValidator().Validate(job).ErrorMessages.Select(e => e.Message).ToArray();

        [Fact]
        public void FieldsAtTheirLimitsPass_NullIsInvalidJson()
        {
            // The maximal request passes, including its null metadata value; a null request yields
            // only the JSON error.
            Assert.Empty(Errors(Job()));
            Assert.Equal(new[] { "Invalid JSON." }, Errors(null));
        }

        [Fact]
        public void EveryMissingRequiredFieldIsReported()
        {
            // Only JobId is set, and to whitespace, which still counts as missing. The correlation
            // key and label are absent but produce no errors, so they are optional.
            Assert.Equal(new[]
            {
                "You must specify a jobId.", "You must specify a jobType.", "You must specify a valid creationTimestamp ISO date.",
                "You must specify a progress.", "You must specify either status from Waiting, InProgress, Canceled, Completed, Failed.",
                "You must specify a clientApplication.", "You must specify a clientApplicationVersion.", "You must specify a clientHostname."
            }, Errors(new JobMonitoringMessageRequest { JobId = " " }));
        }

        [Fact]
        public void OverlongFieldsAreReportedWithTheirBounds()
        {
            var job = Job();
            // One character past each maximum: 201 for jobId, 65 for jobType (6 + 58 + 1), and
            // 1025 for each 1024-character field.
            job.JobId += "i"; job.JobType += "2"; job.CorrelationKey += "k"; job.CorrelationLabel += "l";
            job.ClientApplication += "a"; job.ClientApplicationVersion += "v"; job.ClientHostname += "h";
            Assert.Equal(new[]
            {
                "jobId must be between 1 and 200 characters.", "jobType must be between 1 and 64 characters.",
                "correlationKey must be between 1 and 200 characters.", "correlationLabel must be between 1 and 1024 characters.",
                "clientApplication must be between 1 and 1024 characters.", "clientApplicationVersion must be between 1 and 1024 characters.",
                "clientHostname must be between 1 and 1024 characters."
            }, Errors(job));
        }

        [Theory]
        [InlineData("2Render")]
        [InlineData("Render_2")]
        public void JobTypeIsLettersAndDigitsNotStartingWithADigit(string jobType)
        {
            // Each bad type stays within 64 characters and breaks only the character rule, so
            // exactly one error appears.
            var job = Job();
            job.JobType = jobType;
            Assert.Single(Errors(job));
        }

        [Theory]
        [InlineData(-0.01)]
        [InlineData(1.01)]
        public void ProgressIsBetweenZeroAndOne(double progress)
        {
            var job = Job();
            // Passed as double because decimal cannot be an attribute argument. A value just
            // outside 0..1 on either side gives the single range error.
            job.Progress = (decimal)progress;
            Assert.Equal(new[] { "Number of progress must be between 0 and 1" }, Errors(job));
        }

        [Fact]
        public void MetadataKeysAndValuesAreChecked()
        {
            var job = Job();
            // Three entries, each breaking one rule: a blank key, a 201-character key, and a
            // 1025-character value.
            job.Metadata = new Dictionary<string, string> { [" "] = "x", [new string('m', 201)] = "x", ["k"] = new string('x', 1025) };
            Assert.Equal(new[]
            {
                "You must specify a metadata key.", "Each key in Job Metadata must be between 1 and 200 characters.",
                "Each value in Node Metadata must be between 0 and 1024 characters."
            }, Errors(job));
        }
    }
}
