/*
 * Reports a refused option; the message joins field and reason, as Host: HostRequired.
 */
namespace Demuxer.Sdk.Tunnels.Ssh;

public sealed class SshTunnelRefusedException(SshTunnelField field, SshTunnelRefusalReason reason) : Exception($"{field}: {reason}")
{
    public SshTunnelField Field { get; } = field;

    public SshTunnelRefusalReason Reason { get; } = reason;
}
