/*
 * Checks OWIN middleware order and static file serving. FilesStartup chains three middlewares that
 * each append to an X-Order header and then serves a temp folder; the second middleware ends the
 * request early on /stop.
 */
using System.IO;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;
using Owin;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.Web
{
    public class FilesStartup
    {
        /// <summary>
        /// A new random folder under the temp path, created once when the class is first used.
        /// </summary>
        public static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Configuration(IAppBuilder app)
        {
            File.WriteAllText(Path.Combine(Folder, "index.html"), "<p>ui</p>");
            app.Use((context, next) => { context.Response.Headers["X-Order"] = "1"; return next(); });
            app.Use((context, next) =>
            {
                context.Response.Headers["X-Order"] += "2";
                // Completing without calling next skips the third middleware and the file server,
                // so /stop gets the header 12 and an empty body.
                return context.Request.Path.Value == "/stop" ? Task.CompletedTask : next();
            });
            app.Use((context, next) => { context.Response.Headers["X-Order"] += "3"; return next(); });
            // With an empty request path and default files on, the root request is served
            // index.html.
            app.UseFileServer(new FileServerOptions { FileSystem = new PhysicalFileSystem(Folder), RequestPath = new PathString(""), EnableDefaultFiles = true });
        }
    }

    public class KatanaHostTests : IClassFixture<ApiHost<FilesStartup>>
    {
        private readonly ApiHost<FilesStartup> _host;

        public KatanaHostTests(ApiHost<FilesStartup> host)
        {
            _host = host;
        }

        [Theory]
        [InlineData("", "123", "<p>ui</p>")]
        [InlineData("stop", "12", "")]
        public void MiddlewaresRunInOrderUntilOneEndsTheRequestAndFilesAreServed(string path, string order, string body)
        {
            var response = _host.Client.GetAsync(path).Result;
            Assert.Equal(order, string.Join(",", response.Headers.GetValues("X-Order")));
            Assert.Equal(body, response.Content.ReadAsStringAsync().Result);
        }
    }
}
