/*
 * Declares internet connectivity checks: one yields a plain Offline/Online status, two yield
 * richer results.
 */
namespace TORBETOR.Utility
{
    public interface IInternetConnection
    {
        InternetConnectionStatus Check();
        InternetConnectionResult CheckFromWorldTimeApi();
        InternetConnectionResult CheckFromWindowsTimeServer();
    }

    public enum InternetConnectionStatus
    {
        Offline,
        Online
    }
}
