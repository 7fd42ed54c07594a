namespace Demuxer.Sdk.Tunnels.Ssh;

/// <summary>
/// The two ways a tunnel can sign in: password or private key.
/// </summary>
public enum SshTunnelAuthentication
{
    Password,

    PrivateKey
}
