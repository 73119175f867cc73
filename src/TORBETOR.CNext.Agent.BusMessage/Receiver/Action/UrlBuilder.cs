/*
 * Maps an application name to the web address of a given host, using a fixed pattern per
 * application and rejecting unknown names.
 */
using System;

namespace TORBETOR.CNext.Agent.BusMessage.Receiver.Action
{
    public class UrlBuilder: IUrlBuilder
    {
        public string BuildUrl(string hostNameUrl, string applicationName)
        {
            // Matching ignores case, so "VIA" and "Via" both give the via URL. The application
            // name must not be null.
            var application = applicationName.ToLower();
            switch (application)
            {
                case "via":
                case "ipd-via":
                    return BuildUrlForVia(hostNameUrl);
                
                case "xsquare":
                    return BuildUrlForXsquare(hostNameUrl);
                
                // Any other name throws rather than falling back to a default address.
                default:
                    throw new ArgumentOutOfRangeException(nameof(applicationName), $"Cannot build url for application '{applicationName}'");
            }
        }

        private static string BuildUrlForVia(string hostNameUrl)
        {
            return $"http://{hostNameUrl}:4200";
        }

        private static string BuildUrlForXsquare(string hostNameUrl)
        {
            return $"http://{hostNameUrl}/";
        }
    }
}
