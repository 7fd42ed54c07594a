/*
 * Validates tunnel options, builds the SSH login and connects only when the server's host key is
 * listed in the known-hosts file and not revoked. Validation throws SshTunnelRefusedException at
 * the first failing check, in field order, before any file is read or connection made. The
 * returned tunnel is closed when the client reports an error.
 */
namespace Demuxer.Sdk.Tunnels.Ssh;

using Demuxer.Sdk.Tunnels.DependencyInjection;
using Demuxer.Sdk.Tunnels.Ssh.HostKeys;
using Microsoft.Extensions.DependencyInjection;
using Renci.SshNet;
using Renci.SshNet.Common;

internal sealed class SshTunnels : ISshTunnels
{
    public async Task<ISshTunnel> OpenAsync(SshTunnelOptions options, CancellationToken cancellationToken)
    {
        var password = options.Authentication == SshTunnelAuthentication.Password;
        // A password is only checked for being empty, so a whitespace password passes; the other
        // text fields need a non-space character.
        Refuse(String.IsNullOrWhiteSpace(options.Host), SshTunnelField.Host, SshTunnelRefusalReason.HostRequired);
        Refuse(options.Port is < 1 or > 65535, SshTunnelField.Port, SshTunnelRefusalReason.PortOutOfRange);
        Refuse(String.IsNullOrWhiteSpace(options.User), SshTunnelField.User, SshTunnelRefusalReason.UserRequired);
        Refuse(password && String.IsNullOrEmpty(options.Password), SshTunnelField.Password, SshTunnelRefusalReason.PasswordRequired);
        Refuse(!password && String.IsNullOrWhiteSpace(options.KeyFile), SshTunnelField.KeyFile, SshTunnelRefusalReason.KeyFileRequired);

        AuthenticationMethod login;

        try
        {
            login = password ? new PasswordAuthenticationMethod(options.User, options.Password) : new PrivateKeyAuthenticationMethod(options.User, new PrivateKeyFile(options.KeyFile!, options.KeyPassphrase));
        }
        catch (SshPassPhraseNullOrEmptyException)
        {
            throw new SshTunnelRefusedException(SshTunnelField.KeyPassphrase, SshTunnelRefusalReason.KeyPassphraseRequired);
        }

        var known = KnownHosts.For(options.KnownHostsFile, options.Host, options.Port);
        var client = new SshClient(new ConnectionInfo(options.Host, options.Port, options.User, login));

        client.HostKeyReceived += (_, e) =>
        {
            // Matching is by key bytes alone. Example: a key listed once plainly and once as
            // @revoked gives two matches, one revoked, so CanTrust is false and ConnectAsync
            // fails.
            var same = known.Where(k => k.Key.SequenceEqual(e.HostKey));
            e.CanTrust = same.Any() && same.All(k => !k.Revoked);
        };

        await client.ConnectAsync(cancellationToken);

        var tunnel = new SshTunnel(client);

        // Off SSH.NET's listener thread, so that a Closed handler may dispose the tunnel.
        client.ErrorOccurred += (_, _) => Task.Run(tunnel.Close);

        return tunnel;
    }

    static void Refuse(Boolean refused, SshTunnelField field, SshTunnelRefusalReason reason)
    {
        if (refused)
        {
            throw new SshTunnelRefusedException(field, reason);
        }
    }
}

public static class SshTunnelsBuilderExtensions
{
    /// <summary>
    /// Registers ISshTunnels as a singleton.
    /// </summary>
    public static TunnelsBuilder AddSsh(this TunnelsBuilder builder)
    {
        builder.Services.AddSingleton<ISshTunnels, SshTunnels>();

        return builder;
    }
}
