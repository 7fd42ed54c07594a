namespace Demuxer.Sdk.Tunnels.Ssh;

/// <summary>
/// Names each tunnel setting a caller can supply.
/// </summary>
public enum SshTunnelField
{
    Host,

    Port,

    User,

    Password,

    KeyFile,

    KeyPassphrase
}
