using System.Runtime.Loader;
using TELTATRO.Blicks.Contracts;
using TELTATRO.Blicks.Resolver.Loading;
using Microsoft.Extensions.DependencyInjection;
using NUnit.Framework;

namespace TELTATRO.Blicks.TestKit.Assertions;

/// <summary>
///     Contract-compliance assertions for a loaded Blick — the checks every Blick's own test suite runs so a
///     contract violation is caught at build time / in CI, not at shell runtime.
/// </summary>
public static class LoadedBlickAssert
{
    /// <summary>
    ///     Runs the full baseline contract-compliance battery. This is what
    ///     <see cref="BlickContractTestBase" /> invokes for a Blick under test.
    /// </summary>
    public static void IsValid(LoadedBlick loaded)
    {
        // Each check throws on its first failure, so later checks run only after the earlier ones
        // have passed.
        IsIsolated(loaded);
        HasVersion(loaded);
        HasRoutes(loaded);
        ConfigureServicesSucceeds(loaded);
    }

    /// <summary>
    ///     Asserts the Blick loaded into its own <see cref="BlickLoadContext" /> (never the default context) —
    ///     the Blick V2 isolation contract.
    /// </summary>
    public static void IsIsolated(LoadedBlick loaded)
    {
        var context = AssemblyLoadContext.GetLoadContext(loaded.Assembly);

        Assert.That(context, Is.InstanceOf<BlickLoadContext>(),
            $"Blick '{loaded.Blick.Name}' must be loaded into a BlickLoadContext, not the default context.");
        Assert.That(context, Is.Not.SameAs(AssemblyLoadContext.Default),
            $"Blick '{loaded.Blick.Name}' must NOT be in the default AssemblyLoadContext.");
        Assert.That(loaded.Context!.Name, Does.StartWith("Blick:"),
            $"BlickLoadContext.Name should start with 'Blick:' (Blick: '{loaded.Blick.Name}', actual: '{loaded.Context.Name}').");
    }

    /// <summary>
    ///     Asserts the shared contract assembly is present (in the default context) so a Blick's
    ///     <c>AssemblyLoadContext.GetLoadContext(typeof(IBlick).Assembly)</c> identity check would resolve
    ///     correctly. Useful in Blick-internal tests that assert identity before trying to cast.
    /// </summary>
    public static void ContractIsShared()
    {
        var contractContext = AssemblyLoadContext.GetLoadContext(typeof(IBlick).Assembly);

        // If the contract assembly were also loaded per Blick, there would be two distinct IBlick
        // types, and casting a Blick to the host's IBlick would fail.
        Assert.That(contractContext, Is.SameAs(AssemblyLoadContext.Default),
            "The IBlick contract assembly must remain in the default AssemblyLoadContext to preserve single type identity.");
    }

    /// <summary>Asserts <see cref="IBlick.Version" /> returns a non-empty value.</summary>
    public static void HasVersion(LoadedBlick loaded)
    {
        Assert.That(loaded.Version, Is.Not.Null.And.Not.Empty,
            $"LoadedBlick.Version must not be empty (Blick: '{loaded.Blick.Name}').");
    }

    /// <summary>
    ///     Asserts the Blick ships at least one routable component — a type carrying a Microsoft.AspNetCore.Components
    ///     route attribute. A Blick with no routable components cannot be navigated to.
    /// </summary>
    public static void HasRoutes(LoadedBlick loaded)
    {
        // GetTypes throws ReflectionTypeLoadException if any type fails to load. That surfaces as
        // a test error rather than this assertion's message.
        var routeType = loaded.Assembly.GetTypes().FirstOrDefault(HasRouteAttribute);

        Assert.That(routeType, Is.Not.Null,
            $"Blick '{loaded.Blick.Name}' assembly contains no types with [Route] / [@page] attributes. " +
            "A Blick must have at least one routable component so the shell can navigate to it.");
    }

    /// <summary>
    ///     Asserts invoking <see cref="IBlick.ConfigureServices" /> against a throwaway
    ///     <see cref="ServiceCollection" /> does not throw.
    /// </summary>
    public static void ConfigureServicesSucceeds(LoadedBlick loaded)
    {
        // A fresh collection on every call keeps registrations from earlier checks from affecting
        // this one.
        var services = new ServiceCollection();

        Assert.That(() => loaded.Blick.ConfigureServices(services), Throws.Nothing,
            $"IBlick.ConfigureServices threw on Blick '{loaded.Blick.Name}'.");
    }

    /// <summary>Runs <see cref="IBlick.ConfigureServices" /> and asserts the named service type was registered.</summary>
    public static ServiceDescriptor RegistersService(LoadedBlick loaded, string serviceTypeName)
    {
        var services = new ServiceCollection();
        // This call is not wrapped, so an exception from ConfigureServices ends the test as an
        // error, not as an assertion failure.
        loaded.Blick.ConfigureServices(services);

        // This compares the simple Name, without the namespace, so types with the same name in
        // different namespaces are treated alike. A generic service appears as, for example,
        // "IRepo`1". When several descriptors match, the first registered one is returned.
        var descriptor = services.FirstOrDefault(item => item.ServiceType.Name == serviceTypeName);

        Assert.That(descriptor, Is.Not.Null,
            $"Blick '{loaded.Blick.Name}' ConfigureServices did not register a service named '{serviceTypeName}'. " +
            $"Registered: [{string.Join(", ", services.Select(item => item.ServiceType.Name))}].");
        // This line is reached only when the assertion above passed, so the descriptor is
        // non-null.
        return descriptor!;
    }

    /// <summary>
    ///     Asserts a Blick type and its assembly landed in the Blick's own <see cref="BlickLoadContext" />, and that
    ///     the same assembly is NOT resolvable from the default context — i.e. its private dependencies did not
    ///     leak into the shared context (Blick V2 isolation).
    /// </summary>
    public static void TypeIsPrivateToBlick(LoadedBlick loaded, Type type)
    {
        var typeContext = AssemblyLoadContext.GetLoadContext(type.Assembly);

        Assert.That(typeContext, Is.SameAs(loaded.Context),
            $"Type '{type.FullName}' must load into Blick '{loaded.Blick.Name}'s BlickLoadContext, not '{typeContext?.Name ?? "<null>"}'.");
        Assert.That(typeContext, Is.Not.SameAs(AssemblyLoadContext.Default),
            $"Type '{type.FullName}' must NOT be in the default AssemblyLoadContext — it is a private Blick dependency.");

        var assemblyName = type.Assembly.GetName();
        // LoadFromAssemblyName throws when the default context cannot resolve the name, so any
        // exception type passes here. If the call succeeds, the default context can find this
        // assembly by name, which means a private dependency is visible to the shared context.
        Assert.That(() => AssemblyLoadContext.Default.LoadFromAssemblyName(assemblyName), Throws.Exception,
            $"Assembly '{assemblyName.Name}' must NOT be resolvable from the default AssemblyLoadContext — a private Blick dependency leaked to the shared context.");
    }

    /// <summary>
    ///     Asserts an embedded static-web asset was laid out under the Blick's static-assets directory, where the
    ///     shell can serve it at <c>_content/&lt;blick-name&gt;/&lt;asset-path&gt;</c> (Blick V2 convention: the
    ///     resolver-materialised <c>wwwroot</c> layout uses the assembly file name — <c>&lt;blick-name&gt;.Blicks</c>
    ///     — as the <c>_content</c> path segment, so the expected pack-relative layout is
    ///     <c>_content/&lt;AssemblyName&gt;/&lt;relativeAssetPath&gt;</c>).
    /// </summary>
    public static void HasStaticAsset(LoadedBlick loaded, string relativeAssetPath)
    {
        // This is checked first so that a null root never reaches Path.Combine below.
        Assert.That(loaded.WwwrootPath, Is.Not.Null,
            $"Blick '{loaded.Blick.Name}' has no WwwrootPath — it shipped no static web assets.");

        // Callers pass forward-slash paths. For example, "css/site.css" becomes "css\site.css" on
        // Windows before it is combined with the wwwroot root.
        var assetPath = Path.Combine(loaded.WwwrootPath!, relativeAssetPath.Replace('/', Path.DirectorySeparatorChar));

        Assert.That(File.Exists(assetPath), Is.True,
            $"Blick '{loaded.Blick.Name}' static asset '{relativeAssetPath}' was not laid out at '{assetPath}'. " +
            $"The resolver should extract wwwroot assets so the shell can serve them at _content/{loaded.Assembly.GetName().Name}/.");
    }

    /// <summary>
    ///     True when the type is tagged with the Microsoft.AspNetCore.Components route attribute (<c>[Route]</c>, which
    ///     <c>@page</c> also generates). Matched by type full name so the
    ///     check does not require the Components.Web package at the TestKit assembly level.
    /// </summary>
    private static bool HasRouteAttribute(Type type)
    {
        // With inherit: false, only attributes declared on the type itself count. Matching the
        // exact full name means an attribute class derived from RouteAttribute is not recognised.
        return type.GetCustomAttributes(inherit: false).Any(attr =>
            string.Equals(
                attr.GetType().FullName,
                "Microsoft.AspNetCore.Components.RouteAttribute",
                StringComparison.Ordinal));
    }
}
