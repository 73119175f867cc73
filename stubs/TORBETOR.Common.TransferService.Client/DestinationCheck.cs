// Stand-in for the TORBETOR.Common.TransferService.Client library (not to be had here): the
// transfer service's destination check, done here for the endpoints this machine can reach.
using System;
using System.IO;
using TORBETOR.Common.MediaLocationService.Client;
using TORBETOR.Common.TransferService.Client.Common;

namespace TORBETOR.Common.TransferService.Client.TestDestination
{
    /// <summary>
    /// A "file" endpoint whose prefix is a local folder (a path or a file URI) is tested by
    /// writing and removing a file there; an endpoint of another protocol fails as not testable.
    /// </summary>
    public static class DestinationCheck
    {
        public static TestStatus Check(EndpointResponse endpoint)
        {
            if (!string.Equals(endpoint.Protocol, "file", StringComparison.OrdinalIgnoreCase))
            {
                return Failed(StatusCode.NotSupported, $"The transfer service stand-in cannot test {endpoint.Protocol} endpoints");
            }

            var folder = Uri.TryCreate(endpoint.Prefix, UriKind.Absolute, out var uri) && uri.IsFile ? uri.LocalPath : endpoint.Prefix;
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return Failed(StatusCode.NotFound, $"Folder {folder} does not exist");
            }

            var probe = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".tmp");
            try
            {
                File.WriteAllText(probe, string.Empty);
                File.Delete(probe);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                return Failed(StatusCode.AccessDenied, $"Folder {folder} is not writable: {exception.Message}");
            }

            return new TestStatus { Code = StatusCode.Ok, Description = $"Folder {folder} is writable", State = TestStatusResponse.Succeeded };
        }

        private static TestStatus Failed(StatusCode code, string description)
        {
            return new TestStatus { Code = code, Description = description, State = TestStatusResponse.Failed };
        }
    }
}
