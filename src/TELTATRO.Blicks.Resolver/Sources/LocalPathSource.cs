/*
 * Serves Blick packages straight from a folder of .nupkg files. Each call rescans the folder and
 * opens every package to read its nuspec identity, matching the Blick name case-insensitively.
 * Versions come back with no hash, and Fetch reads the file whose identity carries the version
 * asked for.
 */
using NuGet.Packaging;
using NuGetVersion = NuGet.Versioning.NuGetVersion;

namespace TELTATRO.Blicks.Resolver.Sources;

/// <summary>
/// The .nupkg files of one folder, identified by their nuspec. Gives no content hash.
/// </summary>
public sealed class LocalPathSource : IBlickSource
{
    private readonly string folder;

    /// <summary>
    /// A source over the given folder.
    /// </summary>
    public LocalPathSource(string folder)
    {
        this.folder = folder;
    }

    /// <inheritdoc />
    public string Name => folder;

    /// <inheritdoc />
    public Task<IReadOnlyList<(NuGetVersion Version, string? Sha512)>> GetVersions(string blickName, CancellationToken cancellationToken)
    {
        IReadOnlyList<(NuGetVersion, string?)> versions = Packages(blickName).Select(package => (package.Version, (string?)null)).ToList();
        return Task.FromResult(versions);
    }

    /// <inheritdoc />
    public Task<byte[]> Fetch(string blickName, NuGetVersion version, CancellationToken cancellationToken)
    {
        // First throws when no package in the folder holds that version.
        return File.ReadAllBytesAsync(Packages(blickName).First(package => package.Version == version).Path, cancellationToken);
    }

    private IEnumerable<(string Path, NuGetVersion Version)> Packages(string blickName)
    {
        // File names play no part; only the identity inside each package counts, so a renamed file
        // is still found.
        foreach (string path in Directory.EnumerateFiles(folder, "*.nupkg"))
        {
            using PackageArchiveReader reader = new(path);
            var identity = reader.GetIdentity();
            if (string.Equals(identity.Id, blickName, StringComparison.OrdinalIgnoreCase))
            {
                yield return (path, identity.Version);
            }
        }
    }
}
