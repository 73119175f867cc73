namespace TORBETOR.CNext.Agent.DataLayer
{
    using System;
    using TORBETOR.CNext.Agent.Domain;
    using TORBETOR.Utility.Datalayer;

    /// <summary>
    /// Configuration rows keyed by string name; values are stored as text and converted on read.
    /// </summary>
    public interface IConfigParamRepository : IBaseRepository<ConfigParam, string>
    {
        #region Public Methods and Operators
        /// <summary>Get value by key </summary>
        /// <param name="key">Parameter key to retreive</param>
        /// <param name="defaultValue">default value if not exist</param>
        /// <param name="throwException">flag to throw exception, default is true</param>
        /// <typeparam name="T">convertible object</typeparam>
        /// <returns>Object value or default object is not exist</returns>
        T GetValue<T>(string key, T defaultValue = default(T), bool throwException = true) where T : IConvertible;

        /// <summary>
        /// Stores a new text value for the key; the caller commits through the unit of work.
        /// </summary>
        string UpdateValue(string key, string value);

        #endregion
    }
}
