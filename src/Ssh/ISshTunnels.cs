namespace Demuxer.Sdk.Tunnels.Ssh;

/// <summary>
/// Opens an SSH tunnel from the given options.
/// </summary>
public interface ISshTunnels
{
    Task<ISshTunnel> OpenAsync(SshTunnelOptions options, CancellationToken cancellationToken);
}
