using Unity;

namespace TORBETOR.Utility
{
    /// <summary>
    /// The one Unity container of the process, for code that is not built by the container itself.
    /// </summary>
    public static class DependencyResolver
    {
        public static IUnityContainer UnityContainer { get; } = new UnityContainer();

        public static T Resolve<T>()
        {
            return UnityContainer.Resolve<T>();
        }

        public static T Resolve<T>(string name)
        {
            return UnityContainer.Resolve<T>(name);
        }
    }
}
