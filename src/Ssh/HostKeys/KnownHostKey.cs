namespace Demuxer.Sdk.Tunnels.Ssh.HostKeys;

/// <summary>
/// One known_hosts entry that matched a host.
/// </summary>
internal sealed class KnownHostKey
{
    public required String Type { get; init; }

    public required Byte[] Key { get; init; }

    public Boolean Revoked { get; init; }
}
