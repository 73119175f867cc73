using System;

namespace TORBETOR.Utility
{
    public interface ITimeSynchronizedChecker
    {
        /// <summary>
        /// True when this machine's clock is within the allowed drift of an internet time source,
        /// false when it is not, null when no source answered.
        /// </summary>
        bool? IsTimeSynchronized();
    }

    /// <summary>
    /// Signed cloud requests are refused past five minutes of clock drift, so that is the limit.
    /// </summary>
    public class TimeSynchronizedChecker : ITimeSynchronizedChecker
    {
        public static readonly TimeSpan AllowedDrift = TimeSpan.FromMinutes(5);
        private readonly IInternetConnection _internetConnection;

        public TimeSynchronizedChecker(IInternetConnection internetConnection)
        {
            _internetConnection = internetConnection;
        }

        public bool? IsTimeSynchronized()
        {
            var result = _internetConnection.CheckFromWorldTimeApi();
            if (result.Status != InternetConnectionStatus.Online)
            {
                result = _internetConnection.CheckFromWindowsTimeServer();
            }

            if (result.Status != InternetConnectionStatus.Online || result.UtcTime == null)
            {
                return null;
            }

            return (DateTime.UtcNow - result.UtcTime.Value).Duration() <= AllowedDrift;
        }
    }
}
