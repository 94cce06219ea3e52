/*
 * Turns Blick names with NuGet version ranges into loaded plug-ins, one Blick at a time.
 * ResolveAndLoad calls ResolveOne for each Blick; unless FailFast is set, it records a failure and
 * moves on, while cancellation always propagates. ResolveOne pools versions from every source,
 * picks the best match and fetches that package. It then checks the hash, caches the package and
 * has Extract lay out the DLLs and static assets before loading them into a new BlickLoadContext.
 */
using System.Security.Cryptography;
using NuGet.Common;
using NuGet.Frameworks;
using NuGet.Packaging;
using NuGet.Versioning;
using TELTATRO.Blicks.Contracts;
using TELTATRO.Blicks.Resolver.Loading;
using TELTATRO.Blicks.Resolver.Selection;
using TELTATRO.Blicks.Resolver.Sources;

namespace TELTATRO.Blicks.Resolver;

/// <summary>
/// Picks a version of each selected Blick from the sources, fetches and lays out its package, and
/// loads it into its own <see cref="BlickLoadContext" />.
/// </summary>
public sealed class BlickResolver
{
    /// <summary>
    /// Resolves and loads each selected Blick. A failure is logged, then thrown with FailFast or else
    /// listed in <see cref="LoadedBlickSet.Unresolved" />.
    /// </summary>
    public async Task<LoadedBlickSet> ResolveAndLoad(SelectedVersions selectedVersions, ResolverOptions options, CancellationToken cancellationToken)
    {
        LoadedBlickSet set = new();
        foreach ((string name, string version) in selectedVersions.Items)
        {
            try
            {
                set.Loaded.Add(await ResolveOne(name, version, options, cancellationToken));
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                // One string goes to the logger, to the thrown exception and to Unresolved, and it
                // names the Blick and the range it was asked for.
                string message = $"Blick '{name}' ({version}): {exception.Message}";
                options.Logger?.LogError(message);
                if (options.FailFast)
                {
                    throw new InvalidOperationException(message, exception);
                }
                set.Unresolved.Add(message);
            }
        }
        return set;
    }

    private static async Task<LoadedBlick> ResolveOne(string name, string versionRange, ResolverOptions options, CancellationToken cancellationToken)
    {
        VersionRange range = VersionRange.Parse(versionRange);
        List<(IBlickSource Source, NuGetVersion Version, string? Sha512)> candidates = new();
        foreach (IBlickSource source in options.Sources)
        {
            foreach ((NuGetVersion version, string? sha512) in await source.GetVersions(name, cancellationToken))
            {
                // Prereleases are dropped before matching, so without AllowPrerelease a range such
                // as [2.0.0-beta] finds no candidate.
                if (options.AllowPrerelease || !version.IsPrerelease)
                {
                    candidates.Add((source, version, sha512));
                }
            }
        }
        // When no candidate falls in the range, as for a Blick that no source holds, this gives
        // the 'no version matches' error.
        NuGetVersion best = range.FindBestMatch(candidates.Select(candidate => candidate.Version))
            ?? throw new InvalidOperationException($"no version matches '{range}' in {string.Join(", ", options.Sources.Select(source => source.Name))}.");
        // If several sources hold the best version, the first one in options.Sources wins and only
        // its hash is checked.
        var chosen = candidates.First(candidate => candidate.Version == best);
        if (chosen.Sha512 == null && options.RequireContentHash)
        {
            throw new InvalidOperationException($"{chosen.Source.Name} gives no content hash for {best}.");
        }

        byte[] package = await chosen.Source.Fetch(name, best, cancellationToken);
        // A missing hash gets past this point unless RequireContentHash stopped it above; a hash
        // that is given must equal the base64 SHA-512 of the fetched bytes exactly.
        if (chosen.Sha512 != null && Convert.ToBase64String(SHA512.HashData(package)) != chosen.Sha512)
        {
            throw new InvalidOperationException($"the content hash of {best} from {chosen.Source.Name} does not match the package.");
        }
        Directory.CreateDirectory(options.CacheDirectory);
        string packagePath = Path.Combine(options.CacheDirectory, $"{name}.{best.ToNormalizedString()}.nupkg");
        await File.WriteAllBytesAsync(packagePath, package, cancellationToken);

        string folder = Path.Combine(options.LayoutDirectory, name, best.ToNormalizedString());
        string? wwwrootPath = Extract(packagePath, folder);
        BlickLoadContext context = new(name, folder);
        // All DLLs in the folder load into the Blick's context, which hands the contract back to
        // the default context, so IsAssignableFrom compares against the resolver's own IBlick
        // type.
        Type blickType = Directory.GetFiles(folder, "*.dll")
            .SelectMany(dll => context.LoadFromAssemblyPath(dll).GetExportedTypes())
            .FirstOrDefault(type => !type.IsAbstract && typeof(IBlick).IsAssignableFrom(type))
            ?? throw new InvalidOperationException($"package {best} has no exported IBlick implementation.");
        // Activator needs a public parameterless constructor; without one, the exception is caught
        // in ResolveAndLoad like any other failure.
        IBlick blick = (IBlick)Activator.CreateInstance(blickType)!;
        return new LoadedBlick(blick, blickType.Assembly, context, best.ToNormalizedString(), wwwrootPath);
    }

    /// <summary>
    /// Extracts the lib folder nearest to the running framework into the folder itself, and the
    /// package's staticwebassets/ into folder/wwwroot. Returns the wwwroot, or null when there is none.
    /// </summary>
    private static string? Extract(string packagePath, string folder)
    {
        using PackageArchiveReader reader = new(packagePath);
        // The runtime version becomes a target framework (8.0 gives net8.0), and the nearest
        // compatible lib group is chosen against it.
        NuGetFramework running = NuGetFramework.Parse($"net{Environment.Version.Major}.{Environment.Version.Minor}");
        FrameworkSpecificGroup? lib = NuGetFrameworkUtility.GetNearest(reader.GetLibItems(), running);
        foreach (string file in lib?.Items ?? [])
        {
            // Dropping the first two path segments puts the assemblies directly in the folder, so
            // lib/net8.0/X.dll becomes X.dll.
            reader.ExtractFile(file, Path.Combine(folder, string.Join('/', file.Split('/').Skip(2))), NullLogger.Instance);
        }
        List<string> assets = reader.GetFiles("staticwebassets").ToList();
        foreach (string file in assets)
        {
            // The prefix is cut off, so staticwebassets/hello.css lands at wwwroot/hello.css.
            reader.ExtractFile(file, Path.Combine(folder, "wwwroot", file["staticwebassets/".Length..]), NullLogger.Instance);
        }
        return assets.Count > 0 ? Path.Combine(folder, "wwwroot") : null;
    }
}
