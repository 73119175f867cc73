namespace TORBETOR.CNext.Agent.Api.Location
{
    using System;
    using Dto.Common;

    /// <summary>
    /// The media location service keeps an endpoint's protocol as the lower-case protocol name,
    /// e.g. Protocols.Sftp as "sftp".
    /// </summary>
    public static class ProtocolConverter
    {
        public static string ConvertProtocolToString(Protocols protocol)
        {
            return protocol.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// Case-insensitive; a name that is no protocol throws ArgumentException.
        /// </summary>
        public static Protocols ConvertStringToProtocol(string protocol)
        {
            return (Protocols)Enum.Parse(typeof(Protocols), protocol, true);
        }
    }
}
