/*
 * A tunnel that forwards a remote host and port to a local endpoint and reports when it closes.
 */
namespace Demuxer.Sdk.Tunnels.Ssh;

using System.Net;

public interface ISshTunnel : IAsyncDisposable
{
    Task<IPEndPoint> ForwardAsync(String host, Int32 port, CancellationToken cancellationToken);

    event EventHandler Closed;
}
