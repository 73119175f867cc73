/*
 * Defines a yes/no license check and an implementation of it. The implementation builds a new
 * XSecure license for fixed application and module numbers on every call, returns its Valid flag,
 * and logs the license's message at debug level when the check fails.
 */
using TORBETOR.Logging;
using TORBETOR.Utility;
using System;

namespace TORBETOR.Utility.Licensing
{
    public interface ILicenseValidation
    {
        bool IsValid();
    }

    public class XSecureLicenseValidation : ILicenseValidation
    {
        private const uint XSecureThisAppNb = 41;
        private const uint XSecureThisModNb = 10;

        private static readonly ILogger Log = DependencyResolver.Resolve<ILoggerProvider>().GetLogger(typeof(XSecureLicenseValidation));

        /// <summary>
        /// Each call queries the native library again, so a license that stops being valid while
        /// the process runs is seen on the next call.
        /// </summary>
        public bool IsValid()
        {
            var xSecureLic = GetLicense();
            if (!xSecureLic.Valid)
            {
                Log.Debug("XSecure license is not valid for " +
                    Release.GetCurrent().ProductName + ". Error base package: " + xSecureLic.Message);
            }
            return xSecureLic.Valid;
        }

        public static XSecureLicense GetLicense()
        {
            return new XSecureLicense(XSecureThisAppNb, XSecureThisModNb, true);
        }
    }


    public interface ILicense
    {
        bool Valid { get; set; }
        DateTime? EndDate { get; set; }
    }
}
