using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TORBETOR.CNext.Agent.IoTClient
{
    /// <summary>
    /// The WebSocket URL of the AWS IoT device gateway, signed with AWS Signature Version 4 in the
    /// query string: GET of "/mqtt", the host header as the only signed header, an empty payload.
    /// </summary>
    public static class SignedUrlBuilder
    {
        private const string Algorithm = "AWS4-HMAC-SHA256";
        private const string Service = "iotdevicegateway";

        /// <param name="scheme">ws or wss</param>
        /// <param name="host">host[:port], sent as the Host header</param>
        public static string Build(string scheme, string host, string region, string accessKey, string secretKey, DateTime utcNow)
        {
            var amzDate = utcNow.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
            var dateStamp = amzDate.Substring(0, 8);
            var credentialScope = $"{dateStamp}/{region}/{Service}/aws4_request";
            var query = $"X-Amz-Algorithm={Algorithm}" +
                        $"&X-Amz-Credential={Uri.EscapeDataString(accessKey + "/" + credentialScope)}" +
                        $"&X-Amz-Date={amzDate}" +
                        "&X-Amz-SignedHeaders=host";
            var canonicalRequest = $"GET\n/mqtt\n{query}\nhost:{host}\n\nhost\n{Hex(Sha256(string.Empty))}";
            var stringToSign = $"{Algorithm}\n{amzDate}\n{credentialScope}\n{Hex(Sha256(canonicalRequest))}";

            var key = Encoding.UTF8.GetBytes("AWS4" + secretKey);
            foreach (var part in new[] { dateStamp, region, Service, "aws4_request" })
            {
                key = HmacSha256(key, part);
            }

            return $"{scheme}://{host}/mqtt?{query}&X-Amz-Signature={Hex(HmacSha256(key, stringToSign))}";
        }

        private static byte[] Sha256(string text)
        {
            using (var sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(Encoding.UTF8.GetBytes(text));
            }
        }

        private static byte[] HmacSha256(byte[] key, string text)
        {
            using (var hmac = new HMACSHA256(key))
            {
                return hmac.ComputeHash(Encoding.UTF8.GetBytes(text));
            }
        }

        private static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }
    }
}
