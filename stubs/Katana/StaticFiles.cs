// Stand-in for Katana's static files (Microsoft.Owin.StaticFiles, Microsoft.Owin.FileSystems; not
// to be had here): serves the files of a folder, with default files for folders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;

namespace Microsoft.Owin.FileSystems
{
    public class PhysicalFileSystem
    {
        public PhysicalFileSystem(string root)
        {
            Root = Path.GetFullPath(root);
        }

        public string Root { get; }

        /// <summary>
        /// The full path of <paramref name="subpath"/> ("/a/b.html") under the root, or null when
        /// it would leave the root.
        /// </summary>
        public string GetFullPath(string subpath)
        {
            var fullPath = Path.GetFullPath(Path.Combine(Root, subpath.TrimStart('/')));
            return fullPath.StartsWith(Root, StringComparison.Ordinal) ? fullPath : null;
        }
    }
}

namespace Microsoft.Owin.StaticFiles
{
    public class FileServerOptions
    {
        public PhysicalFileSystem FileSystem { get; set; }

        /// <summary>The request path under which the files are served ("" for all).</summary>
        public PathString RequestPath { get; set; }

        /// <summary>A request for a folder gets its first default file (default.htm(l), index.htm(l)).</summary>
        public bool EnableDefaultFiles { get; set; }

        /// <summary>Folder listings are not served by this stand-in; a folder without default file is passed on.</summary>
        public bool EnableDirectoryBrowsing { get; set; }
    }

    internal static class FileServer
    {
        private static readonly string[] DefaultFiles = { "default.htm", "default.html", "index.htm", "index.html" };

        private static readonly Dictionary<string, string> ContentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".html", "text/html" }, { ".htm", "text/html" }, { ".css", "text/css" }, { ".js", "application/javascript" },
            { ".json", "application/json" }, { ".map", "application/json" }, { ".txt", "text/plain" }, { ".xml", "text/xml" },
            { ".png", "image/png" }, { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".gif", "image/gif" },
            { ".svg", "image/svg+xml" }, { ".ico", "image/x-icon" }, { ".woff", "font/woff" }, { ".woff2", "font/woff2" },
            { ".ttf", "font/ttf" }, { ".eot", "application/vnd.ms-fontobject" }
        };

        /// <summary>
        /// Answers GET and HEAD requests for files of a known type; anything else goes on to next.
        /// </summary>
        public static async Task Serve(FileServerOptions options, IOwinContext context, Func<Task> next)
        {
            var request = context.Request;
            if ((request.Method != "GET" && request.Method != "HEAD") ||
                !request.Path.StartsWithSegments(options.RequestPath, out var subpath))
            {
                await next();
                return;
            }

            var path = options.FileSystem.GetFullPath(Uri.UnescapeDataString(subpath.Value));
            if (path != null && options.EnableDefaultFiles && Directory.Exists(path))
            {
                // As a browser resolves relative links against the folder, the folder URL ends with "/".
                if (!request.Path.Value.EndsWith("/"))
                {
                    context.Response.StatusCode = 301;
                    context.Response.Headers["Location"] = request.PathBase.Value + request.Path.Value + "/" + request.Uri.Query;
                    return;
                }

                var folder = path;
                path = DefaultFiles.Select(f => Path.Combine(folder, f)).FirstOrDefault(File.Exists);
            }

            if (path == null || !File.Exists(path) || !ContentTypes.TryGetValue(Path.GetExtension(path), out var contentType))
            {
                await next();
                return;
            }

            context.Response.StatusCode = 200;
            context.Response.ContentType = contentType;
            if (request.Method == "GET")
            {
                using (var file = File.OpenRead(path))
                {
                    await file.CopyToAsync(context.Response.Body);
                }
            }
        }
    }
}

namespace Owin
{
    public static class FileServerExtensions
    {
        public static IAppBuilder UseFileServer(this IAppBuilder app, FileServerOptions options)
        {
            return app.Use((context, next) => FileServer.Serve(options, context, next));
        }
    }
}
