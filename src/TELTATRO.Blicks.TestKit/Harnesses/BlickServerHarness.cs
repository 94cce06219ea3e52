/*
 * Resolves and loads a Blick selection with a BlickServer registry as the only source, reached
 * either by URL or through an HttpClient the caller supplies. It uses the same cache and layout
 * folders under the test temp directory as the local harness, but requires content hashes.
 */
using TELTATRO.Blicks.Resolver;
using TELTATRO.Blicks.Resolver.Loading;
using TELTATRO.Blicks.Resolver.Selection;
using TELTATRO.Blicks.Resolver.Sources;
using TELTATRO.Common.Logging;

namespace TELTATRO.Blicks.TestKit.Harnesses;

/// <summary>
/// Drives BlickResolver.ResolveAndLoad against a BlickServer as the single feed.
/// </summary>
public static class BlickServerHarness
{
    public static Task<LoadedBlickSet> LoadFromRegistry(string registryURL, string apiKey, IEnumerable<(string BlickName, string Version)> selection, string testTempDir, IErrorLogger? logger = null, bool failFast = true)
    {
        // The source receives no HttpClient here, only the URL and API key.
        var source = new BlickServerSource(registryURL, apiKey, null, logger);
        return Run(source, selection, testTempDir, logger, failFast);
    }

    public static Task<LoadedBlickSet> LoadFromRegistry(HttpClient registryClient, string apiKey, IEnumerable<(string BlickName, string Version)> selection, string testTempDir, IErrorLogger? logger = null, bool failFast = true)
    {
        // The caller's client is handed to the source. When the client has no BaseAddress, the
        // string "blickserver" is passed in the URL position.
        var source = new BlickServerSource(registryClient.BaseAddress?.ToString() ?? "blickserver", apiKey, registryClient, logger);
        return Run(source, selection, testTempDir, logger, failFast);
    }

    private static Task<LoadedBlickSet> Run(BlickServerSource source, IEnumerable<(string BlickName, string Version)> selection, string testTempDir, IErrorLogger? logger, bool failFast)
    {
        var options = new ResolverOptions {
            Sources = [source],
            CacheDirectory = Path.Combine(testTempDir, "cache"),
            LayoutDirectory = Path.Combine(testTempDir, "layout"),
            FailFast = failFast,
            RequireContentHash = true,
            AllowPrerelease = true,
            Logger = logger
        };
        // The selection is copied into an array once. CancellationToken.None means the load cannot
        // be cancelled from the test.
        return new BlickResolver().ResolveAndLoad(SelectedVersions.Of(selection.ToArray()), options, CancellationToken.None);
    }
}
