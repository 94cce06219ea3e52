using TELTATRO.Blicks.Resolver.Loading;
using TELTATRO.Blicks.TestKit.Assertions;
using TELTATRO.Blicks.TestKit.Harnesses;
using NUnit.Framework;

namespace TELTATRO.Blicks.TestKit;

/// <summary>
/// The NUnit base class of a Blick's own test suite: loads the Blick under test once, from its package
/// folder into a temporary directory, and checks it with <see cref="LoadedBlickAssert.IsValid" />.
/// </summary>
public abstract class BlickContractTestBase
{
    /// <summary>
    /// The Blick under test, as its package is named.
    /// </summary>
    protected abstract string BlickName { get; }

    /// <summary>
    /// The NuGet version range the Blick is chosen by.
    /// </summary>
    protected abstract string VersionConstraint { get; }

    /// <summary>
    /// The folder holding the Blick's .nupkg files.
    /// </summary>
    protected abstract string PackageDirectory { get; }

    /// <summary>
    /// The Blick as it was loaded.
    /// </summary>
    protected LoadedBlick Loaded { get; private set; } = null!;

    /// <summary>
    /// Loads the Blick under test before the suite's tests run.
    /// </summary>
    [OneTimeSetUp]
    public async Task LoadBlickUnderTest()
    {
        string testTempDir = Directory.CreateTempSubdirectory("blick-").FullName;
        LoadedBlickSet set = await BlickLoadHarness.Load(BlickName, VersionConstraint, PackageDirectory, testTempDir);
        Loaded = set.Loaded.Single();
    }

    /// <summary>
    /// Runs the baseline contract battery on the loaded Blick.
    /// </summary>
    [Test]
    public void LoadedBlickIsValid()
    {
        LoadedBlickAssert.IsValid(Loaded);
    }
}
