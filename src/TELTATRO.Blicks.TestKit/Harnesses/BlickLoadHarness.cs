/*
 * Wraps BlickResolver for tests that read packages from a local folder. Each Load overload turns
 * its input into SelectedVersions and resolves with options whose cache and layout directories
 * live under the caller's temp directory. LoadAndAssert loads with fail-fast on, validates each
 * loaded Blick, and then checks the shared contract.
 */
using TELTATRO.Blicks.Resolver;
using TELTATRO.Blicks.Resolver.Loading;
using TELTATRO.Blicks.Resolver.Selection;
using TELTATRO.Blicks.Resolver.Sources;
using TELTATRO.Blicks.TestKit.Assertions;
using TELTATRO.Common.Logging;

namespace TELTATRO.Blicks.TestKit.Harnesses;

/// <summary>
/// Sets up a BlickResolver under a test's temp directory (isolated cache + layout) and runs it.
/// </summary>
public static class BlickLoadHarness
{
    public static Task<LoadedBlickSet> Load(string packageID, string versionConstraint, string packageDirectory, string testTempDir, IErrorLogger? logger = null, bool failFast = true)
    {
        // A single package becomes a one-element selection, with the version constraint passed in
        // the Version position.
        return Load(new[] { (packageID, versionConstraint) }, packageDirectory, testTempDir, logger, failFast);
    }

    public static Task<LoadedBlickSet> Load(IEnumerable<(string BlickName, string Version)> items, string packageDirectory, string testTempDir, IErrorLogger? logger = null, bool failFast = true)
    {
        return Load(SelectedVersions.Of(items.ToArray()), packageDirectory, testTempDir, logger, failFast);
    }

    public static Task<LoadedBlickSet> Load(SelectedVersions selectedVersions, string packageDirectory, string testTempDir, IErrorLogger? logger = null, bool failFast = true)
    {
        ResolverOptions options = BuildOptions(packageDirectory, testTempDir, logger, failFast);
        // A new resolver is created on every call, so the only thing carried between calls is what
        // sits in the given directories.
        BlickResolver resolver = new();
        return resolver.ResolveAndLoad(selectedVersions, options, CancellationToken.None);
    }

    public static async Task<LoadedBlickSet> LoadAndAssert(string packageID, string versionConstraint, string packageDirectory, string testTempDir, IErrorLogger? logger = null)
    {
        var set = await Load(packageID, versionConstraint, packageDirectory, testTempDir, logger, true);
        foreach (var loaded in set.Loaded)
        {
            LoadedBlickAssert.IsValid(loaded);
        }
        // This runs once, after the per-Blick checks, and does not depend on how many Blicks
        // loaded.
        LoadedBlickAssert.ContractIsShared();
        return set;
    }

    private static ResolverOptions BuildOptions(string packageDirectory, string testTempDir, IErrorLogger? logger, bool failFast)
    {
        // The local package folder is the only source. Content hashes are not required, unlike in
        // BlickServerHarness, and prerelease versions are allowed.
        return new() {
            Sources = [new LocalPathSource(packageDirectory)],
            CacheDirectory = Path.Combine(testTempDir, "cache"),
            LayoutDirectory = Path.Combine(testTempDir, "layout"),
            FailFast = failFast,
            RequireContentHash = false,
            AllowPrerelease = true,
            Logger = logger
        };
    }
}
