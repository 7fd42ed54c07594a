/*
 * Starts tunnel registration on a service collection by returning a builder that holds it.
 */
namespace Demuxer.Sdk.Tunnels.DependencyInjection;

using Microsoft.Extensions.DependencyInjection;

public static class ServiceCollectionExtensions
{
    public static TunnelsBuilder AddTunnels(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        // The builder only carries the collection, so later calls register services on the same
        // instance.
        return new TunnelsBuilder { Services = services };
    }
}

public sealed class TunnelsBuilder
{
    public required IServiceCollection Services { get; init; }
}
