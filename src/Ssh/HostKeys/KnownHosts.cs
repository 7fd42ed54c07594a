/*
 * Finds the stored public keys for one host and port in a known_hosts-style file. For reads the
 * file line by line, strips an optional @revoked marker, and keeps a line only when its pattern
 * field matches the name from NameOf. Matches tries each comma-separated pattern either as a
 * salted hash through HashMatches or as a wildcard through Glob. Keys whose base64 does not decode
 * are dropped, and the rest of the file is still read.
 */
namespace Demuxer.Sdk.Tunnels.Ssh.HostKeys;

using System.Security.Cryptography;
using System.Text;

internal static class KnownHosts
{
    const String HashedPrefix = "|1|";
    const String RevokedMarker = "@revoked";

    public static IReadOnlyList<KnownHostKey> For(String path, String host, Int32 port)
    {
        if (!File.Exists(path))
        {
            return Array.Empty<KnownHostKey>();
        }

        var name = NameOf(host, port);

        var keys = new List<KnownHostKey>();

        foreach (var raw in File.ReadLines(path))
        {
            // A null separator with RemoveEmptyEntries splits on any run of whitespace.
            var fields = raw.Split((Char[]?) null, StringSplitOptions.RemoveEmptyEntries);
            var revoked = fields.Length > 0 && String.Equals(fields[0], RevokedMarker, StringComparison.Ordinal);

            if (revoked)
            {
                // Dropping the marker puts the patterns back at index 0, so revoked and plain
                // lines go through the same checks.
                fields = fields[1..];
            }

            // Skips comments, lines with other @ markers, and lines lacking patterns, key type and
            // key.
            if (fields.Length < 3 || fields[0].StartsWith('#') || fields[0].StartsWith('@') || !Matches(fields[0], name))
            {
                continue;
            }

            var key = Decoded(fields[2]);

            if (key is not null)
            {
                keys.Add(new KnownHostKey { Type = fields[1], Key = key, Revoked = revoked });
            }
        }

        return keys;
    }

    static String NameOf(String host, Int32 port)
    {
        var lowered = host.ToLowerInvariant();

        // For example, host Example.com and port 2222 give [example.com]:2222.
        return port == 22 ? lowered : $"[{lowered}]:{port}";
    }

    static Boolean Matches(String patterns, String name)
    {
        var matched = false;

        foreach (var pattern in patterns.Split(','))
        {
            // A matching negated pattern rejects the line, whatever the other patterns matched.
            if (pattern.StartsWith('!'))
            {
                if (Glob(pattern[1..], name))
                {
                    return false;
                }
            }
            else if (pattern.StartsWith(HashedPrefix, StringComparison.Ordinal) ? HashMatches(pattern, name) : Glob(pattern, name))
            {
                matched = true;
            }
        }

        return matched;
    }

    static Boolean HashMatches(String pattern, String name)
    {
        // Needs exactly a salt and a digest separated by one bar.
        var fields = pattern[HashedPrefix.Length..].Split('|');

        if (fields.Length != 2)
        {
            return false;
        }

        try
        {
            var salt = Convert.FromBase64String(fields[0]);
            var digest = Convert.FromBase64String(fields[1]);
            // Salt is the HMAC key, so a stored hash matches only the exact lowercased name.
            var actual = HMACSHA1.HashData(salt, Encoding.ASCII.GetBytes(name));

            return CryptographicOperations.FixedTimeEquals(actual, digest);
        }
        catch (FormatException)
        {
            return false;
        }
    }

    /// <summary>
    /// Treats '?' as any one character and '*' as any run. Pattern characters are lowered because
    /// the name already is. After a mismatch past a '*', the star takes one more name character and
    /// matching retries: "*.example.com" against "a.example.com" fails at 'a', then matches.
    /// </summary>
    static Boolean Glob(String pattern, String name)
    {
        var p = 0;
        var n = 0;
        var star = -1;
        var backtrack = 0;

        while (n < name.Length)
        {
            if (p < pattern.Length && (pattern[p] is '?' || Char.ToLowerInvariant(pattern[p]) == name[n]))
            {
                p++;
                n++;
            }
            else if (p < pattern.Length && pattern[p] is '*')
            {
                star = p++;
                backtrack = n;
            }
            else if (star >= 0)
            {
                p = star + 1;
                n = ++backtrack;
            }
            else
            {
                return false;
            }
        }

        // Trailing stars can match nothing.
        while (p < pattern.Length && pattern[p] is '*')
        {
            p++;
        }

        return p == pattern.Length;
    }

    static Byte[]? Decoded(String base64)
    {
        try
        {
            return Convert.FromBase64String(base64);
        }
        catch (FormatException)
        {
            return null;
        }
    }
}
