using NuGetVersion = NuGet.Versioning.NuGetVersion;

namespace TELTATRO.Blicks.Resolver.Sources;

/// <summary>
/// A feed of Blick packages.
/// </summary>
public interface IBlickSource
{
    /// <summary>
    /// The feed's name in messages.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// The versions of a Blick the feed holds, each with the base64 SHA-512 of its .nupkg where the
    /// feed has one.
    /// </summary>
    Task<IReadOnlyList<(NuGetVersion Version, string? Sha512)>> GetVersions(string blickName, CancellationToken cancellationToken);

    /// <summary>
    /// The .nupkg bytes of one version.
    /// </summary>
    Task<byte[]> Fetch(string blickName, NuGetVersion version, CancellationToken cancellationToken);
}
