namespace Demuxer.Sdk.Tunnels.Ssh;

/// <summary>
/// Reasons a set of tunnel options can be refused.
/// </summary>
public enum SshTunnelRefusalReason
{
    HostRequired,

    PortOutOfRange,

    UserRequired,

    PasswordRequired,

    KeyFileRequired,

    KeyPassphraseRequired
}
