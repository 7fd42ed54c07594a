namespace Demuxer.Sdk.Tunnels.Ssh;

/// <summary>
/// Where and how a tunnel logs in; OpenAsync refuses what is missing.
/// </summary>
public sealed class SshTunnelOptions
{
    public String Host { get; init; } = "";

    public Int32 Port { get; init; } = 22;

    public String User { get; init; } = "";

    public SshTunnelAuthentication Authentication { get; init; }

    public String? Password { get; init; }

    public String? KeyFile { get; init; }

    public String? KeyPassphrase { get; init; }

    /// <summary>
    /// The known_hosts file that the server's key must be in.
    /// </summary>
    public String KnownHostsFile { get; init; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ssh", "known_hosts");
}
