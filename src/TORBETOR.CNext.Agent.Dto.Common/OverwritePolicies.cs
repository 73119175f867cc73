namespace TORBETOR.CNext.Agent.Dto.Common
{
    /// <summary>
    /// Whether a transfer may overwrite an existing file on the endpoint. 0 is left for "not
    /// supplied", which the agent turns into Enabled.
    /// </summary>
    public enum OverwritePolicies
    {
        Enabled = 1,
        Disabled = 2
    }
}
