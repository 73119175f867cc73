using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.DataLayer.StandIn;
using TORBETOR.Logging;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.Data
{
    public class ParametersTests
    {
        private readonly TestLog _log = new TestLog();

        private static Dictionary<string, string> Settings() => new Dictionary<string, string>
        {
            ["MlsHost"] = "mls", ["CtsHost"] = "cts", ["UiFolder"] = "ui", ["EventLogSource"] = "src",
            ["CorsAllowedOrigins"] = "*", ["CloudLink"] = "link:1", ["ThresholdMessageToKeepInDays"] = " 3 ",
            ["JobNotificationsBatchSize"] = "4", ["DelayBetweenHeartbeatMessagesInSeconds"] = "5",
            ["BandwidthLimit"] = "6", ["TopicPrefix"] = "tp/", ["MaxJobNotificationsPerSeconds"] = "7",
            ["UseSecureProtocol"] = "True", ["CloudRegion"] = "region", ["CloudAccessKey"] = "ak",
            ["CloudEncryptedSecretKey"] = "sk", ["CloudEncryptionIv"] = "iv",
        };

        private Parameters Load(Dictionary<string, string> settings)
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, JsonConvert.SerializeObject(new { Settings = settings }));
            var parameters = new Parameters(new StandInUnitOfWorkFactory(new StandInStore(path)).CreateUnitOfWork(), _log);
            parameters.Load();
            return parameters;
        }

        [Fact]
        public void Load_FillsEveryPropertyFromItsKey()
        {
            var p = Load(Settings());

            Assert.Equal(
                new object[] { "mls", "cts", "ui", "src", "*", "link:1", 3, 4, TimeSpan.FromSeconds(5), 6, "tp/", 7, true, "region", "ak", "sk", "iv" },
                new object[] { p.MlsHost, p.CtsHost, p.UiFolder, p.EventLogSource, p.CorsAllowedOrigins, p.CloudLink, p.ThresholdMessageToKeepInDays,
                    p.JobNotificationsBatchSize, p.DelayBetweenHeartbeatMessages, p.BandwidthLimit, p.TopicPrefix, p.MaxJobNotificationsPerSeconds,
                    p.UseSecureProtocol, p.CloudRegion, p.CloudAccessKey, p.CloudEncryptedSecretKey, p.CloudEncryptionIv });
        }

        [Fact]
        public void Load_AbsentKeyThrows_AndBadValuesAreAllLoggedBeforeOneException()
        {
            var settings = Settings();
            settings.Remove("DelayBetweenHeartbeatMessagesInSeconds");
            Assert.Contains("DelayBetweenHeartbeatMessagesInSeconds", Assert.Throws<Exception>(() => Load(settings)).Message);

            settings = Settings();
            settings["BandwidthLimit"] = "many";
            settings["UseSecureProtocol"] = "maybe";
            settings["DelayBetweenHeartbeatMessagesInSeconds"] = "soon";
            Assert.Throws<Exception>(() => Load(settings));
            Assert.Equal(3, _log.Errors.Count);
            Assert.Contains("'UseSecureProtocol' with value 'maybe'", string.Join("|", _log.Errors));
        }

        [Fact]
        public void UpdateParameterByKey_ConvertsStoresAndCommitsKnownPublicKeysOnly()
        {
            var factory = new StandInUnitOfWorkFactory(new StandInStore(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standin-data.json")));
            var p = new Parameters(factory.CreateUnitOfWork(), _log);
            p.Load();

            Assert.Equal("70", p.UpdateParameterByKey("BandwidthLimit", "70"));
            Assert.Equal(70, p.BandwidthLimit);
            Assert.Equal("", p.UpdateParameterByKey("NoSuchKey", "1"));
            Assert.Equal("", p.UpdateParameterByKey("DelayBetweenHeartbeatMessagesInSeconds", "1"));
            Assert.Throws<ArgumentException>(() => p.UpdateParameterByKey("BandwidthLimit", "lots"));

            using (var unitOfWork = factory.CreateUnitOfWork())
            {
                Assert.Equal(70, unitOfWork.ConfigParamRepository.GetValue<int>("BandwidthLimit"));
                Assert.Equal(10, unitOfWork.ConfigParamRepository.GetValue<int>("DelayBetweenHeartbeatMessagesInSeconds"));
            }
        }

        private class TestLog : ILoggerProvider, ILogger
        {
            public List<string> Errors { get; } = new List<string>();
            public LogicalContext LogicalContext { get; } = new LogicalContext();
            public ILogger GetLogger(Type type) => this;
            public void Debug(string message) { }
            public void Info(string message) { }
            public void Warn(string message) { }
            public void Error(string message) => Errors.Add(message);
            public void Error(Exception exception, string message) => Errors.Add(message);
        }
    }
}
