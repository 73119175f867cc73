/*
 * Keeps the ConfigParams table in line with the parameters the agent expects: it adds missing keys
 * with defaults, removes listed keys, and rewrites values that still hold a listed old default.
 * Each helper looks up a key with Find and only marks changes on the context, so nothing reaches
 * the database until the caller saves. The add step leaves existing values untouched, so values
 * already set are kept when seeding runs again.
 */
using System.Collections.Generic;
using TORBETOR.CNext.Agent.Domain;

namespace TORBETOR.CNext.Agent.DataLayerEF
{
	public class SeedParameters
	{

        /// <summary>
        /// Find checks entities the context already tracks, including ones just added, so the same
        /// key is not added twice in one pass.
        /// </summary>
        private static void AddIfNotExists(CNextAgentDbContext context, string key, string value)
        {
            var existingParameter = context.ConfigParams.Find(key);

            if (existingParameter == null)
                context.ConfigParams.Add(new ConfigParam() { Key = key, Value = value });
        }

        private static void DeleteExistingParameter(CNextAgentDbContext context, string key)
        {
            var existingParameter = context.ConfigParams.Find(key);

            if (existingParameter != null)
                context.ConfigParams.Remove(existingParameter);
        }

        private static void UpdateIfEquals(CNextAgentDbContext context, string key, string oldValue, string newValue)
        {
            var existingParameter = context.ConfigParams.Find(key);

            if (existingParameter == null) return;

            if (existingParameter.Value == oldValue)
            {
                existingParameter.Value = newValue;
            }
        }

        public static void InsertParametersIfNotExists(CNextAgentDbContext context)
        {
            AddIfNotExists(context, "MlsHost", "localhost");
            AddIfNotExists(context, "CtsHost", "localhost");
            AddIfNotExists(context, "UiFolder", "ui");
            AddIfNotExists(context, "EventLogSource", "TORBETOR.CNext.Agent");
            AddIfNotExists(context, "CorsAllowedOrigins", "");
            AddIfNotExists(context, "CloudLink", "cloudlink.example");
            // The message and notification cleanup reads this as an int, the number of days of
            // rows to keep.
            AddIfNotExists(context, "ThresholdMessageToKeepInDays", "7");
            AddIfNotExists(context, "JobNotificationsBatchSize", "20");
            AddIfNotExists(context, "DelayBetweenHeartbeatMessagesInSeconds", "60");
            AddIfNotExists(context, "BandwidthLimit", "50");
            AddIfNotExists(context, "TopicPrefix", "");
            AddIfNotExists(context, "MaxJobNotificationsPerSeconds", "50");
            AddIfNotExists(context, "UseSecureProtocol", "true");
            AddIfNotExists(context, "CloudRegion", "us-east-1");
            AddIfNotExists(context, "CloudAccessKey", "");
            AddIfNotExists(context, "CloudEncryptedSecretKey", "");
            AddIfNotExists(context, "CloudEncryptionIv", "");

        }

        /// <summary>
        /// Removes each listed key if it is present and skips keys that are absent.
        /// </summary>
        public static void DeleteExistingParameters(CNextAgentDbContext context)
        {
            DeleteExistingParameter(context, "BaseUrlUi");
            DeleteExistingParameter(context, "BaseUrlUiApi");
            DeleteExistingParameter(context, "BaseUrlProxyApi");
            DeleteExistingParameter(context, "BaseUrlMonitoringApi");
            DeleteExistingParameter(context, "ClientCertificateSubjectName");
            DeleteExistingParameter(context, "CertificationAuthorityCertificateSubjectName");

        }

        /// <summary>
        /// If this runs after InsertParametersIfNotExists on the same context, a CloudLink just
        /// added as "cloudlink.example" is also rewritten, because Find returns added entities too.
        /// </summary>
        public static void UpdateExistingParameters(CNextAgentDbContext context)
        {
            UpdateIfEquals(context, "CtsHost", "http://localhost:80", "localhost");
            UpdateIfEquals(context, "MlsHost", "http://localhost:80", "localhost");
            UpdateIfEquals(context, "CloudLink", "cloudlink.example", "cloudlink-ats.example");
        }
    }
}
