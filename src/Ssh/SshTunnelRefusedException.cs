namespace Demuxer.Sdk.Tunnels.Ssh;

/// <summary>
/// Thrown by OpenAsync when options are refused before a connection is made.
/// </summary>
public sealed class SshTunnelRefusedException(SshTunnelField field, SshTunnelRefusalReason reason) : Exception($"{field}: {reason}")
{
    public SshTunnelField Field { get; } = field;

    public SshTunnelRefusalReason Reason { get; } = reason;
}
