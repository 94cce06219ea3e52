/*
 * Loads the packed Hello.Blicks, at 1.0.0 and 2.0.0, through the test harnesses from the folder
 * named in the test assembly's BlickPackages metadata. The tests cover the targeted assertions
 * passing and failing, the version a range picks, how an unknown Blick fails with and without
 * FailFast, and the combination check over a selection. Each test takes a fresh temp directory, so
 * cache and layout folders do not carry over between tests.
 */
using System.Reflection;
using TELTATRO.Blicks.Contracts;
using TELTATRO.Blicks.Resolver.Loading;
using TELTATRO.Blicks.TestKit.Assertions;
using TELTATRO.Blicks.TestKit.Harnesses;
using TELTATRO.Common.Logging;
using NUnit.Framework;

namespace TELTATRO.Blicks.TestKit.Tests;

public sealed class LoadTests
{
    /// <summary>
    /// The folder examples/Hello.Blicks is packed into, at versions 1.0.0 and 2.0.0.
    /// </summary>
    public static readonly string Packages = typeof(LoadTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "BlickPackages").Value!;

    /// <summary>
    /// Each call makes a new uniquely named folder; nothing here deletes it.
    /// </summary>
    public static string TempDir() => Directory.CreateTempSubdirectory("blick-tests-").FullName;

    [Test]
    public async Task LoadAndAssertLoadsHelloAndTargetedChecksPassAndFail()
    {
        LoadedBlick loaded = (await BlickLoadHarness.LoadAndAssert("Hello.Blicks", "1.0.0", Packages, TempDir())).Loaded.Single();

        Assert.That(LoadedBlickAssert.RegistersService(loaded, "IGreeter").ImplementationType?.Name, Is.EqualTo("Greeter"));
        LoadedBlickAssert.HasStaticAsset(loaded, "hello.css");
        LoadedBlickAssert.TypeIsPrivateToBlick(loaded, loaded.Blick.GetType());
        Assert.Throws<AssertionException>(() => LoadedBlickAssert.RegistersService(loaded, "IUnknown"));
        // IBlick comes from the shared default context, so it is not private to the Blick and the
        // check must fail.
        Assert.Throws<AssertionException>(() => LoadedBlickAssert.TypeIsPrivateToBlick(loaded, typeof(IBlick)));
    }

    /// <summary>
    /// '*' floats to the highest stable version, 2.0.0, while [1.0.0] pins exactly; the second
    /// assert shows that the version in the built assembly matches the package version.
    /// </summary>
    [TestCase("[1.0.0]", "1.0.0")]
    [TestCase("*", "2.0.0")]
    public async Task VersionChoiceFollowsTheRange(string range, string expected)
    {
        LoadedBlick loaded = (await BlickLoadHarness.Load("Hello.Blicks", range, Packages, TempDir())).Loaded.Single();

        Assert.That(loaded.Version, Is.EqualTo(expected));
        Assert.That(loaded.Blick.Version, Is.EqualTo(expected));
    }

    [Test]
    public async Task UnknownBlickThrowsWithFailFastAndIsUnresolvedWithout()
    {
        Assert.ThrowsAsync<InvalidOperationException>(() => BlickLoadHarness.Load("Unknown.Blicks", "*", Packages, TempDir()));

        ListLogger logger = new();
        LoadedBlickSet set = await BlickLoadHarness.Load("Unknown.Blicks", "*", Packages, TempDir(), logger, false);
        Assert.That(set.IsReady, Is.False);
        Assert.That(set.Unresolved.Single(), Does.Contain("Unknown.Blicks").And.Contain("no version matches"));
        // ListLogger is itself a list, so this compares the logged messages with Unresolved item
        // by item, in order, because the resolver logs the same string it records.
        Assert.That(logger, Is.EqualTo(set.Unresolved));
    }

    [Test]
    public async Task AssertCombinationValidPassesASetWithoutCollisions()
    {
        LoadedBlickSet set = await BlickCombinationHarness.AssertCombinationValid([("Hello.Blicks", "*")], Packages, TempDir());

        Assert.That(set.Loaded.Single().Version, Is.EqualTo("2.0.0"));
    }

    private static IEnumerable<TestCaseData> BrokenCombinations()
    {
        // Loading both versions of one Blick side by side makes both register '/hello', and the
        // combination check reports that.
        yield return new TestCaseData(new[] { ("Hello.Blicks", "[1.0.0]"), ("Hello.Blicks", "[2.0.0]") }, "Route '/hello' is registered by multiple Blicks").SetName("same route twice");
        yield return new TestCaseData(new[] { ("Hello.Blicks", "1.0.0"), ("Unknown.Blicks", "1.0.0") }, "Did not load: Unknown.Blicks").SetName("Blick not in the folder");
    }

    [TestCaseSource(nameof(BrokenCombinations))]
    public void AssertCombinationValidFails((string, string)[] selection, string message)
    {
        var failure = Assert.ThrowsAsync<AssertionException>(() => BlickCombinationHarness.AssertCombinationValid(selection, Packages, TempDir()));
        Assert.That(failure?.Message, Does.Contain(message));
    }

    private sealed class ListLogger : List<string>, IErrorLogger
    {
        public void LogError(string message) => Add(message);
    }
}
