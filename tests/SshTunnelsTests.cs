/*
 * Integration tests against a running sshd whose directory, port and process id come from the
 * SSHD_DIR, SSHD_PORT and SSHD_PID environment variables; the directory holds the user key and a
 * matching known_hosts file. They cover forwarding, option refusals, host key refusals and the
 * Closed event.
 */
namespace Demuxer.Sdk.Tunnels.Tests;

using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Demuxer.Sdk.Tunnels.DependencyInjection;
using Demuxer.Sdk.Tunnels.Ssh;
using Microsoft.Extensions.DependencyInjection;
using Renci.SshNet.Common;
using Xunit;

public class SshTunnelsTests
{
    static readonly String Dir = Environment.GetEnvironmentVariable("SSHD_DIR")!;

    /// <summary>
    /// Each row passes every earlier check and fails exactly one, since OpenAsync stops at the
    /// first refusal; for example Port 65536 is one above the allowed range, and the last row
    /// supplies an encrypted key without its passphrase.
    /// </summary>
    public static TheoryData<SshTunnelOptions, SshTunnelField, SshTunnelRefusalReason> Refusals => new()
    {
        { new(), SshTunnelField.Host, SshTunnelRefusalReason.HostRequired },
        { new() { Host = "h", Port = 65536, User = "u" }, SshTunnelField.Port, SshTunnelRefusalReason.PortOutOfRange },
        { new() { Host = "h" }, SshTunnelField.User, SshTunnelRefusalReason.UserRequired },
        { new() { Host = "h", User = "u" }, SshTunnelField.Password, SshTunnelRefusalReason.PasswordRequired },
        { new() { Host = "h", User = "u", Authentication = SshTunnelAuthentication.PrivateKey }, SshTunnelField.KeyFile, SshTunnelRefusalReason.KeyFileRequired },
        { new() { Host = "h", User = "u", Authentication = SshTunnelAuthentication.PrivateKey, KeyFile = Dir + "/user" }, SshTunnelField.KeyPassphrase, SshTunnelRefusalReason.KeyPassphraseRequired }
    };

    /// <summary>
    /// Both password and key credentials are set so the same options serve either mode; only the
    /// one chosen by authentication is used.
    /// </summary>
    static Task<ISshTunnel> Open(SshTunnelAuthentication authentication, String knownHosts = "known_hosts") => Open(new()
    {
        Host = "127.0.0.1",
        Port = Int32.Parse(Environment.GetEnvironmentVariable("SSHD_PORT")!),
        User = "tunnel",
        Authentication = authentication,
        Password = "tunnel-password",
        KeyFile = Dir + "/user",
        KeyPassphrase = "tunnel-passphrase",
        KnownHostsFile = Path.Combine(Dir, knownHosts)
    });

    static Task<ISshTunnel> Open(SshTunnelOptions options) =>
        new ServiceCollection().AddTunnels().AddSsh().Services.BuildServiceProvider().GetRequiredService<ISshTunnels>().OpenAsync(options, default);

    [Theory]
    [InlineData(SshTunnelAuthentication.Password)]
    [InlineData(SshTunnelAuthentication.PrivateKey)]
    public async Task ForwardCarriesBytesBothWaysAndEachForwardHasItsOwnEndpoint(SshTunnelAuthentication authentication)
    {
        await using var tunnel = await Open(authentication);
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint) listener.LocalEndpoint).Port;
        var endpoint = await tunnel.ForwardAsync("127.0.0.1", port, default);
        using var client = new TcpClient();
        await client.ConnectAsync(endpoint);
        using var server = await listener.AcceptTcpClientAsync();
        client.GetStream().WriteByte(7);
        // The server replies with the received byte plus one, so reading 8 after sending 7 proves
        // bytes crossed the tunnel in both directions.
        server.GetStream().WriteByte((Byte) (server.GetStream().ReadByte() + 1));

        Assert.Equal(8, client.GetStream().ReadByte());
        // A second forward to the same target must bind a different local port.
        Assert.NotEqual(endpoint, await tunnel.ForwardAsync("127.0.0.1", port, default));
    }

    [Theory]
    [MemberData(nameof(Refusals))]
    public async Task OpenRefusesMissingOption(SshTunnelOptions options, SshTunnelField field, SshTunnelRefusalReason reason)
    {
        var refused = await Assert.ThrowsAsync<SshTunnelRefusedException>(() => Open(options));

        Assert.Equal((field, reason), (refused.Field, refused.Reason));
    }

    [Theory]
    [InlineData("#{0}")]
    [InlineData("{0}@revoked {0}")]
    public async Task OpenRefusesHostKeyThatIsUnknownOrRevoked(String knownHosts)
    {
        var path = Path.GetTempFileName();
        // The first format comments out the first known_hosts line; the second appends a copy
        // marked @revoked, so the key is listed but revoked.
        File.WriteAllText(path, String.Format(knownHosts, File.ReadAllText(Dir + "/known_hosts")));

        await Assert.ThrowsAsync<SshConnectionException>(() => Open(SshTunnelAuthentication.Password, path));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task ClosedIsRaisedOnceWhenTheServerEndsTheSessionOrOnDispose(Boolean serverEnds)
    {
        var tunnel = await Open(SshTunnelAuthentication.Password);
        var closed = new SemaphoreSlim(0);
        tunnel.Closed += (_, _) => closed.Release();

        // Killing the children of sshd ends the session from the server side, which reaches Close
        // through ErrorOccurred; otherwise disposal raises Closed.
        await (serverEnds ? Process.Start("pkill", ["-P", Environment.GetEnvironmentVariable("SSHD_PID")!]).WaitForExitAsync() : tunnel.DisposeAsync().AsTask());

        Assert.True(await closed.WaitAsync(10000));
        // Disposing again after Closed fired must not raise it a second time, so the semaphore
        // count stays 0.
        await tunnel.DisposeAsync();
        Assert.Equal(0, closed.CurrentCount);
    }
}
