/*
 * Command-line example that opens an SSH tunnel from arguments host, port, user, target host,
 * target port and an optional key file, taking the secret from the first input line. It prints the
 * local endpoint, then waits for Enter or tunnel closure before disposing.
 */
#:project ../src/Demuxer.Sdk.Tunnels.csproj
#:package Microsoft.Extensions.DependencyInjection@10.0.15

using Demuxer.Sdk.Tunnels.DependencyInjection;
using Demuxer.Sdk.Tunnels.Ssh;
using Microsoft.Extensions.DependencyInjection;

var tunnels = new ServiceCollection().AddTunnels().AddSsh().Services.BuildServiceProvider().GetRequiredService<ISshTunnels>();
var secret = Console.ReadLine();
var keyFile = args.ElementAtOrDefault(5);

try
{
    await using var tunnel = await tunnels.OpenAsync(new SshTunnelOptions
    {
        Host = args[0],
        Port = Int32.Parse(args[1]),
        User = args[2],
        Authentication = keyFile is null ? SshTunnelAuthentication.Password : SshTunnelAuthentication.PrivateKey,
        Password = secret,
        KeyFile = keyFile,
        KeyPassphrase = secret
    }, default);
    var closed = new SemaphoreSlim(0);
    tunnel.Closed += (_, _) => closed.Release();
    Console.WriteLine(await tunnel.ForwardAsync(args[3], Int32.Parse(args[4]), default));
    await Task.WhenAny(Task.Run(Console.ReadLine), closed.WaitAsync());
}
catch (SshTunnelRefusedException refused)
{
    Console.Error.WriteLine(refused.Message);
    Environment.Exit(1);
}
