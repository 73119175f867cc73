/*
 * Holds agent settings as properties filled from the config-param store through reflection. Load
 * walks every instance property, public or private, skips those marked with
 * IgnorePropertyAttribute, reads a string keyed by the property's own name, converts it with the
 * invariant culture and assigns it. Conversion failures are logged and counted, so a single
 * exception follows once every property has been tried. UpdateParameterByKey sets one public
 * property, writes the raw string back to the store and commits the shared unit of work. The
 * TimeSpan properties are computed from loaded or fixed values and are never loaded themselves.
 */
namespace TORBETOR.CNext.Agent.DataLayer
{
    using System;
    using System.Globalization;
    using System.Reflection;
    using TORBETOR.Logging;


    /// <summary>
    /// Marker for properties that Load must neither read nor assign.
    /// </summary>
    public class IgnorePropertyAttribute : Attribute
    {
        public IgnorePropertyAttribute()
        {
        }
    }

    public class Parameters : IParameters
    {
        #region Fields

        /// <summary>
        /// The same unit of work both reads parameters and commits updates.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;

        private readonly ILogger _log;
        #endregion

        #region Constructors and Destructors

        public Parameters(IUnitOfWork unitOfWork, ILoggerProvider loggerProvider)
        {
            this._unitOfWork = unitOfWork;
            this._log = loggerProvider.GetLogger(typeof(Parameters));
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Load parameters from database
        /// </summary>
        public void Load()
        {
            this._log.Info("Load parameters from database");

            var allPropertiesFound = true;
            // NonPublic is needed so the private DelayBetweenHeartbeatMessagesInSeconds is loaded.
            foreach (var propertyInfo in this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Computed properties have no setter, so assigning them would throw and fail the
                // whole load; the marker keeps them out.
                if (!(propertyInfo.GetCustomAttribute<IgnorePropertyAttribute>() is null))
                {
                    continue;
                }

                var name = propertyInfo.Name;
                // The property name is the store key, so renaming a property changes which
                // parameter it loads.
                var parameter = this._unitOfWork.ConfigParamRepository.GetValue<string>(name);
                if (parameter == null)
                {
                    // A missing value aborts at once, unlike conversion failures, which are
                    // gathered.
                    throw new Exception($"Parameter '{name}' can't be retrieved from database.");
                }

                try
                {

                    // For an int property a stored " 30 " trims and converts to 30, while "abc"
                    // throws and lands in the catch; the invariant culture keeps parsing
                    // independent of the machine's locale.
                    var propertyValue = Convert.ChangeType(parameter.Trim(), propertyInfo.PropertyType, CultureInfo.InvariantCulture);
                    propertyInfo.SetValue(this, propertyValue);
                    // The debug category applies only inside this using block.
                    using (this._log.LogicalContext.PushCategory(LogCategory.Debug))
                    {
                        this._log.Info($"{name} = {parameter}");
                    }
                }
                catch
                {
                    this._log.Error($"Parameter '{name}' with value '{parameter}' can't be converted to type '{propertyInfo.PropertyType}'.");
                    // Keep going so every bad value is logged before the single exception below.
                    allPropertiesFound = false;
                }
            }

            if (!allPropertiesFound)
            {
                throw new Exception("Problem during parameter loading, see above logs");
            }

            this._log.Info("Parameters loaded successfully from database");
        }

        public string UpdateParameterByKey(string key, string value)
        {
            // GetProperty with a name only is case-sensitive and public-only, so unknown keys and
            // the private seconds property return an empty string.
            var info = this.GetType().GetProperty(key);

            if (info == default)
            {
                return string.Empty;
            }

            try
            {
                // Unlike Load, the value is neither trimmed nor parsed with the invariant culture;
                // a computed property has no setter and ends in the ArgumentException below.
                info.SetValue(this, Convert.ChangeType(value, info.PropertyType));
                var stringValue = this._unitOfWork.ConfigParamRepository.UpdateValue(key, value);
                // Commit follows the store write so the update is persisted through the shared
                // unit of work.
                this._unitOfWork.Commit();

                return stringValue;
            }
            catch (Exception ex)
            {
                // Any failure in the try, including store or commit errors, surfaces as this
                // conversion ArgumentException.
                throw new ArgumentException($"Cannot convert value '{value}' in type '{info.PropertyType}' for '{key}' parameter", ex);
            }
        }

        #endregion

        #region Public Properties

        public string UiFolder { get; private set; }

        public string EventLogSource { get; private set; }

        public string CorsAllowedOrigins { get; private set; }

        public string CloudLink { get; private set; }

        public int ThresholdMessageToKeepInDays { get; private set; }

        /// <summary>
        /// Fixed at one second and never read from the store.
        /// </summary>
        [IgnoreProperty]
        public TimeSpan DelayBetweenMessageSentToTheCloud => TimeSpan.FromMilliseconds(1000);

        public int JobNotificationsBatchSize { get; private set; }

        /// <summary>
        /// Loaded under this private name; for example a stored 30 makes
        /// DelayBetweenHeartbeatMessages 00:00:30.
        /// </summary>
        private int DelayBetweenHeartbeatMessagesInSeconds { get; set; }

        [IgnoreProperty]
        public TimeSpan DelayBetweenHeartbeatMessages => TimeSpan.FromSeconds(this.DelayBetweenHeartbeatMessagesInSeconds);

        public int BandwidthLimit { get; private set; }

        public string TopicPrefix { get; private set; }

        public int MaxJobNotificationsPerSeconds { get; private set; }

        /// <summary>
        /// These public setters change values in memory only; storing them requires
        /// UpdateParameterByKey.
        /// </summary>
        public bool UseSecureProtocol { get; set; }

        public string CloudRegion { get; set; }

        public string CloudAccessKey { get; set; }

        public string CloudEncryptedSecretKey { get; set; }

        public string CloudEncryptionIv { get; set; }

        public string MlsHost { get; private set; }

        public string CtsHost { get; private set; }

        #endregion
    }
}
