/*
 * One known-hosts entry: its key type, raw key bytes and revocation mark.
 */
namespace Demuxer.Sdk.Tunnels.Ssh.HostKeys;

internal sealed class KnownHostKey
{
    public required String Type { get; init; }

    public required Byte[] Key { get; init; }

    public Boolean Revoked { get; init; }
}
