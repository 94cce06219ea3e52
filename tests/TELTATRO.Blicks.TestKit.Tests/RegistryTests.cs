/*
 * Runs the resolver against the BlickServer Program hosted in memory by WebApplicationFactory,
 * which serves the same package folder as LoadTests and accepts only the key 'test-key'. One
 * server is started for the whole fixture and disposed after it. The tests cover a hashed load
 * over HTTP, a refused key, and the two content-hash failures the resolver raises when
 * RequireContentHash is on.
 */
using Microsoft.AspNetCore.Mvc.Testing;
using NuGet.Versioning;
using TELTATRO.Blicks.Resolver;
using TELTATRO.Blicks.Resolver.Loading;
using TELTATRO.Blicks.Resolver.Selection;
using TELTATRO.Blicks.Resolver.Sources;
using TELTATRO.Blicks.TestKit.Assertions;
using TELTATRO.Blicks.TestKit.Harnesses;
using NUnit.Framework;

namespace TELTATRO.Blicks.TestKit.Tests;

public sealed class RegistryTests
{
    private WebApplicationFactory<Program> server = null!;

    [OneTimeSetUp]
    public void StartServer()
    {
        // UseSetting feeds the Packages and ApiKey configuration keys that the server program
        // reads at startup.
        server = new WebApplicationFactory<Program>().WithWebHostBuilder(host => host.UseSetting("Packages", LoadTests.Packages).UseSetting("ApiKey", "test-key"));
    }

    [OneTimeTearDown]
    public void StopServer()
    {
        server.Dispose();
    }

    [Test]
    public async Task LoadFromRegistryLoadsHelloWithItsHashChecked()
    {
        LoadedBlickSet set = await BlickServerHarness.LoadFromRegistry(server.CreateClient(), "test-key", [("Hello.Blicks", "[2.0.0]")], LoadTests.TempDir());

        LoadedBlickAssert.IsValid(set.Loaded.Single());
        Assert.That(set.Loaded.Single().Version, Is.EqualTo("2.0.0"));
    }

    [Test]
    public async Task WrongKeyLeavesTheBlickUnresolved()
    {
        // As in LoadTests, the trailing false keeps the failure out of an exception, so the
        // server's 401 comes back as an entry in Unresolved.
        LoadedBlickSet set = await BlickServerHarness.LoadFromRegistry(server.CreateClient(), "wrong-key", [("Hello.Blicks", "*")], LoadTests.TempDir(), null, false);

        Assert.That(set.IsReady, Is.False);
        Assert.That(set.Unresolved.Single(), Does.Contain("the API key was refused"));
    }

    private static IEnumerable<TestCaseData> HashFailures()
    {
        // LocalPathSource gives no hash, so RequireContentHash rejects it before anything is
        // fetched.
        yield return new TestCaseData(new LocalPathSource(LoadTests.Packages), "gives no content hash").SetName("no hash while required");
        yield return new TestCaseData(new WrongHashSource(), "does not match the package").SetName("hash does not match");
    }

    [TestCaseSource(nameof(HashFailures))]
    public async Task ContentHashIsRequiredAndChecked(IBlickSource source, string message)
    {
        string temp = LoadTests.TempDir();
        ResolverOptions options = new() { Sources = [source], CacheDirectory = Path.Combine(temp, "cache"), LayoutDirectory = Path.Combine(temp, "layout"), RequireContentHash = true };
        LoadedBlickSet set = await new BlickResolver().ResolveAndLoad(SelectedVersions.Of(("Hello.Blicks", "*")), options, CancellationToken.None);

        Assert.That(set.Unresolved.Single(), Does.Contain(message));
    }

    private sealed class WrongHashSource : IBlickSource
    {
        private readonly LocalPathSource packages = new(LoadTests.Packages);

        public string Name => "wrong-hash";

        public async Task<IReadOnlyList<(NuGetVersion Version, string? Sha512)>> GetVersions(string blickName, CancellationToken cancellationToken)
        {
            // Every version carries a fixed four-character hash, which cannot equal the
            // 88-character base64 of a SHA-512, so the comparison after fetching fails.
            return (await packages.GetVersions(blickName, cancellationToken)).Select(entry => (entry.Version, (string?)"AAAA")).ToList();
        }

        public Task<byte[]> Fetch(string blickName, NuGetVersion version, CancellationToken cancellationToken)
        {
            return packages.Fetch(blickName, version, cancellationToken);
        }
    }
}
