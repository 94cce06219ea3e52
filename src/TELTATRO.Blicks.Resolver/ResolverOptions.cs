using TELTATRO.Blicks.Resolver.Sources;
using TELTATRO.Common.Logging;

namespace TELTATRO.Blicks.Resolver;

/// <summary>
/// Where a <see cref="BlickResolver" /> looks for Blicks, where it puts them, and how strict it is.
/// </summary>
public sealed class ResolverOptions
{
    /// <summary>
    /// The feeds asked for each Blick's versions.
    /// </summary>
    public required IReadOnlyList<IBlickSource> Sources { get; init; }

    /// <summary>
    /// The folder the fetched .nupkg files are written to.
    /// </summary>
    public required string CacheDirectory { get; init; }

    /// <summary>
    /// The folder each Blick is extracted under, as &lt;name&gt;/&lt;version&gt;/.
    /// </summary>
    public required string LayoutDirectory { get; init; }

    /// <summary>
    /// Throw on the first failure instead of listing it in <see cref="Loading.LoadedBlickSet.Unresolved" />.
    /// </summary>
    public bool FailFast { get; init; }

    /// <summary>
    /// Refuse a package whose source gives no content hash.
    /// </summary>
    public bool RequireContentHash { get; init; }

    /// <summary>
    /// Let prerelease versions be chosen.
    /// </summary>
    public bool AllowPrerelease { get; init; }

    /// <summary>
    /// Receives every failure.
    /// </summary>
    public IErrorLogger? Logger { get; init; }
}
