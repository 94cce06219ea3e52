/*
 * Points the shared contract suite at the packed Hello.Blicks and adds one test that checks the
 * declared contract of the loaded Blick.
 */
using System.Reflection;
using TELTATRO.Blicks.TestKit;
using TELTATRO.Blicks.TestKit.Assertions;
using NUnit.Framework;

namespace Hello.Blicks.Tests;

public sealed class HelloBlickTests : BlickContractTestBase
{
    protected override string BlickName => "Hello.Blicks";

    /// <summary>
    /// NuGet reads a bare version as a minimum, so this means 1.0.0 or higher; [1.0.0] would pin
    /// it.
    /// </summary>
    protected override string VersionConstraint => "1.0.0";

    // The folder the Hello.Blicks build packs into (set in Directory.Build.props).
    protected override string PackageDirectory => typeof(HelloBlickTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "BlickPackages").Value!;

    [Test]
    public void DeclaresAValidContract()
    {
        BlickContract.AssertValid(Loaded.Blick);
    }
}
