// Stand-in for the TORBETOR.Common.TransferService.Client library (not to be had here): the
// generator of new location and endpoint ids.
using System;
using System.Linq;

namespace TORBETOR.Common.TransferService.Client.Location
{
    public interface IFqnGenerator
    {
        string GetLocationFqn();
        string GetEndpointFqn();
    }

    /// <summary>
    /// An id is a new GUID in lower-case base 32 (RFC 4648 letters, no padding): 26 characters,
    /// without the ':' that joins a location id and an endpoint id.
    /// </summary>
    public class FqnGenerator : IFqnGenerator
    {
        private const string Alphabet = "abcdefghijklmnopqrstuvwxyz234567";

        public string GetLocationFqn() => NewId();

        public string GetEndpointFqn() => NewId();

        private static string NewId()
        {
            var bits = string.Concat(Guid.NewGuid().ToByteArray().Select(b => Convert.ToString(b, 2).PadLeft(8, '0'))).PadRight(130, '0');
            return new string(Enumerable.Range(0, 26).Select(i => Alphabet[Convert.ToInt32(bits.Substring(i * 5, 5), 2)]).ToArray());
        }
    }
}
