using System;

namespace TORBETOR.CNext.Agent.Dto.Common
{
    /// <summary>
    /// What an endpoint may be used for; an endpoint that states none gets All.
    /// </summary>
    [Flags]
    public enum Capabilities
    {
        Read = 1,
        Write = 2,
        All = Read | Write
    }
}
