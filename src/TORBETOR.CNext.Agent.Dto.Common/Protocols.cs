namespace TORBETOR.CNext.Agent.Dto.Common
{
    /// <summary>
    /// Transfer protocol of an endpoint. The media location service keeps it as text; the Api's
    /// ProtocolConverter converts between the two. 0 is left for "not supplied".
    /// </summary>
    public enum Protocols
    {
        File = 1,
        Ftp = 2,
        Sftp = 3,
        Smb = 4
    }
}
