/*
 * Checks how KnownHosts.For selects entries from a known_hosts file for a host and port; each
 * result is shown as its first key byte, plus r when revoked.
 */
namespace Demuxer.Sdk.Tunnels.Tests;

using Demuxer.Sdk.Tunnels.Ssh.HostKeys;
using Xunit;

public class KnownHostsTests
{
    [Fact]
    public void ForMatchesOnlyTheEntriesOfHostAndPort()
    {
        var path = Path.GetTempFileName();
        File.WriteAllLines(path,
        [
            "# plain.test ssh-ed25519 AA==",
            "plain.test ssh-ed25519 AQ==",
            "[plain.test]:2222 ssh-ed25519 Ag==",
            "|1|/Fajy0v37dpjprt2c8glzmzJako=|fvO45b0hrkI/51VTIQ3cJ5lYfUA= ssh-ed25519 Aw==",
            "*.wild,!bad.wild ssh-ed25519 BA==",
            "h?.q ssh-ed25519 BQ==",
            "@revoked plain.test ssh-ed25519 Bg==",
            "@cert-authority plain.test ssh-ed25519 Bw==",
            "plain.test ssh-ed25519 not-base64!",
        ]);

        String Keys(String host, Int32 port) => String.Join(",", KnownHosts.For(path, host, port).Select(k => $"{k.Key[0]}{(k.Revoked ? "r" : "")}"));

        // The assertions expect case-insensitive host matching, with the comment, cert-authority
        // and non-base64 lines left out.
        Assert.Equal("1,6r", Keys("Plain.Test", 22));
        Assert.Equal("2", Keys("plain.test", 2222));
        Assert.Equal("3", Keys("hashed.test", 22));
        Assert.Equal("4", Keys("a.wild", 22));
        // The negated pattern excludes bad.wild even though the wildcard would match it.
        Assert.Equal("", Keys("bad.wild", 22));
        Assert.Equal("5", Keys("h1.q", 22));
        // A missing file yields no entries rather than an error.
        Assert.Empty(KnownHosts.For(path + ".missing", "plain.test", 22));
    }
}
