/*
 * Settings for one SSH tunnel; Host and User default to empty so validation refuses them, and the
 * known-hosts file defaults to .ssh/known_hosts in the user profile.
 */
namespace Demuxer.Sdk.Tunnels.Ssh;

public sealed class SshTunnelOptions
{
    public String Host { get; init; } = "";

    public Int32 Port { get; init; } = 22;

    public String User { get; init; } = "";

    public SshTunnelAuthentication Authentication { get; init; }

    public String? Password { get; init; }

    public String? KeyFile { get; init; }

    public String? KeyPassphrase { get; init; }

    public String KnownHostsFile { get; init; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ssh", "known_hosts");
}
