// Stand-in for ASP.NET API Versioning (Microsoft.AspNet.WebApi.Versioning; not to be had here):
// the attribute only records the versions a controller serves, as every route is already unique.
using System;

namespace Microsoft.Web.Http
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ApiVersionAttribute : Attribute
    {
        public ApiVersionAttribute(string version)
        {
            Version = version;
        }

        public string Version { get; }
    }
}
