/*
 * Wraps a connected SSH client as a tunnel that opens local port forwards and raises Closed at
 * most once, whether from disposal or a session error.
 */
namespace Demuxer.Sdk.Tunnels.Ssh;

using System.Net;
using Renci.SshNet;

internal sealed class SshTunnel(SshClient client) : ISshTunnel
{
    Int32 closed;

    public event EventHandler? Closed;

    public Task<IPEndPoint> ForwardAsync(String host, Int32 port, CancellationToken cancellationToken)
    {
        // Port 0 lets the system pick a free loopback port, read back from BoundPort after Start.
        var forward = new ForwardedPortLocal("127.0.0.1", 0, host, (UInt32) port);
        client.AddForwardedPort(forward);
        forward.Start();

        return Task.FromResult(new IPEndPoint(IPAddress.Loopback, (Int32) forward.BoundPort));
    }

    public ValueTask DisposeAsync()
    {
        client.Dispose();
        Close();

        return ValueTask.CompletedTask;
    }

    public void Close()
    {
        // Exchange lets only the first caller raise Closed.
        if (Interlocked.Exchange(ref closed, 1) == 0)
        {
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
