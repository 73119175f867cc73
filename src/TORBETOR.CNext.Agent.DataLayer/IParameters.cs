namespace TORBETOR.CNext.Agent.DataLayer
{
    using System;

    /// <summary>
    /// Read-only view of agent settings; Load must run before the properties are used.
    /// </summary>
    public interface IParameters
    {
        #region Public Methods and Operators

        /// <summary>
        /// Load parameters from database
        /// </summary>
        void Load();

        /// <summary>
        /// Check provided key is an agent property, in the case of success
        /// Attempt to update agent property value and consequently update conf param, otherwise ignore it
        /// </summary>
        /// <param name="key">agent's option key such as EventLogSource</param>
        /// <param name="value">value to update</param>
        /// <returns>return config param value or string.empty if not exist</returns>
        string UpdateParameterByKey(string key, string value);

        #endregion

        #region Public Properties

        /// <summary>
        /// Values come from database rows keyed by the implementing property names.
        /// </summary>
        string UiFolder { get; }

        string EventLogSource { get; }

        string CorsAllowedOrigins { get; }

        string CloudLink { get; }

        int ThresholdMessageToKeepInDays { get; }

        int JobNotificationsBatchSize { get; }

        string MlsHost { get; }
        /// <summary>
        /// Derived from a seconds setting rather than stored directly.
        /// </summary>
        TimeSpan DelayBetweenHeartbeatMessages { get; }

        string CtsHost { get; }

        int BandwidthLimit { get; }

        string TopicPrefix { get; }

        int MaxJobNotificationsPerSeconds { get; }

        /// <summary>
        /// The cloud connection settings are writable so they can be set after loading.
        /// </summary>
        bool UseSecureProtocol { get; set; }

        string CloudRegion { get; set; }

        string CloudAccessKey { get; set; }

        string CloudEncryptedSecretKey { get; set; }

        string CloudEncryptionIv { get; set; }

        /// <summary>
        /// A fixed delay, not read from the database.
        /// </summary>
        TimeSpan DelayBetweenMessageSentToTheCloud { get; }

        #endregion
    }
}
