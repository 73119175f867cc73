/*
 * Reads and changes configuration parameters that are stored as strings under a key, converting
 * each value to the requested type when it is read.
 */
using System;
using System.Globalization;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.Domain;

namespace TORBETOR.CNext.Agent.DataLayerEF.Repository
{
	public class ConfigParamRepository : BaseRepository<ConfigParam, string>, IConfigParamRepository
    {
        public ConfigParamRepository(CNextAgentDbContext context)
            : base(context)
        {
        }

        /// <summary>
        /// A blank key throws, and a missing key returns defaultValue. A stored "7" read as int
        /// gives 7; a value that cannot be converted is rethrown, or returns defaultValue when
        /// throwException is false.
        /// </summary>
        public T GetValue<T>(string key, T defaultValue = default(T), bool throwException = true) where T : IConvertible
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException("key");
            }

            var configParams = Get(key);
            if (configParams == null)
            {
                return defaultValue;
            }

            try
            {
                // InvariantCulture makes parsing independent of the machine's locale.
                return (T)Convert.ChangeType(configParams.Value, typeof(T), CultureInfo.InvariantCulture);
            } catch (Exception)
            {
                if (throwException)
                {
                    throw;
                }
                return defaultValue;
            }
        }

        public string UpdateValue(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException("key");
            }

            var configParams = Get(key);
            // A missing key is not created and the method returns an empty string; a change to an
            // existing row reaches the database only when the unit of work commits.
            if (configParams == null)
            {
                return string.Empty;
            }

            configParams.Value = value;

            return value;
        }
    }
}
