namespace Demuxer.Sdk.Tunnels.Ssh;

/// <summary>
/// Fixed names for the password and key passphrase secrets.
/// </summary>
public static class SshTunnelSecrets
{
    public const String Password = "ssh-password";

    public const String KeyPassphrase = "ssh-key-passphrase";
}
