/*
 * Configures the OWIN pipeline for the UI: a header middleware, then a static file server over a
 * folder beside the assembly, then Web API resolving through the shared Unity container.
 */
namespace TORBETOR.CNext.Agent.Api
{
    using System.IO;
    using System.Reflection;
    using System.Web.Http;
    using System.Web.Http.Dependencies;
    using Microsoft.Owin;
    using Microsoft.Owin.StaticFiles;
    using Microsoft.Owin.FileSystems;
    using Owin;
    using CNext.Agent.DataLayer;
    using Logging;

    public class StartupUi
    {
        /// <summary>
        /// Resolved when the type is first used, so the container must be set up before this class
        /// is touched.
        /// </summary>
        private static readonly ILogger Log = Utility.DependencyResolver.Resolve<ILoggerProvider>().GetLogger(typeof(StartupUi));
        private static readonly IParameters Parameters = Utility.DependencyResolver.Resolve<IParameters>();

        public void Configuration(IAppBuilder appBuilder)
        {
            var configuration = new HttpConfiguration { DependencyResolver = new Utility.Web.DependencyResolver(Utility.DependencyResolver.UnityContainer) };

            // Runs before the file server and Web API, so the UI's responses are never cached.
            appBuilder.Use((context, next) =>
            {
                // Per HTTP, an invalid Expires date such as -1 counts as already expired.
                context.Response.Headers["Cache-Control"] = "no-cache, no-store, must-revalidate";
                context.Response.Headers["Pragma"] = "no-cache";
                context.Response.Headers["Expires"] = "-1";
                return next();
            });

            // Setup supported static files
            appBuilder.UseFileServer(BuildFileServerOptions());

            // Setup Web API
            appBuilder.UseWebApi(configuration);
        }

        /// <summary>
        /// An empty request path serves the folder at the site root. Default files answer directory
        /// requests, and directory listings stay off.
        /// </summary>
        private static FileServerOptions BuildFileServerOptions()
        {
            // UiFolder is joined to the assembly's directory with a backslash, so it is taken as a
            // relative Windows path.
            var executingAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // Get folder
            var path = executingAssemblyPath + "\\" + Parameters.UiFolder;

            Log.Debug($"Ui path = '{path}'");

            // Create file system and add it to file server's options.
            return new FileServerOptions
            {
                FileSystem =
                new PhysicalFileSystem(
                    path),
                RequestPath = new PathString(""),
                EnableDefaultFiles = true,
                EnableDirectoryBrowsing = false
            };
        }
    }
}
