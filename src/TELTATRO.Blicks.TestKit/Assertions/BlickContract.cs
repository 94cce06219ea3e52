/*
 * Checks with NUnit assertions that a Blick meets the contract the rest of the system relies on: a
 * non-empty name, a NuGet version that parses and is not the placeholder, a non-empty group,
 * well-formed nav items and widgets. The generic and Type overloads each build an instance and
 * pass it to the IBlick overload. That overload runs the checks in a fixed order. A failing
 * assertion throws, so the later checks only run on a Blick that passed the earlier ones.
 */
using TELTATRO.Blicks.Contracts;
using NUnit.Framework;
using NuGetVersion = NuGet.Versioning.NuGetVersion;

namespace TELTATRO.Blicks.TestKit.Assertions;

public static class BlickContract
{
    /// <summary>
    /// The new() constraint guarantees a parameterless constructor at compile time; the Type
    /// overload has to check for one at run time instead.
    /// </summary>
    public static void AssertValid<T>() where T : IBlick, new()
    {
        AssertValid(new T());
    }

    public static void AssertValid(Type blickType)
    {
        Assert.That(typeof(IBlick).IsAssignableFrom(blickType), Is.True, $"Type '{blickType.FullName}' does not implement IBlick.");
        // This is checked before Activator.CreateInstance so that a missing public parameterless
        // constructor shows up as a readable assertion failure rather than a
        // MissingMethodException.
        Assert.That(blickType.GetConstructor(Type.EmptyTypes), Is.Not.Null, $"Type '{blickType.FullName}' has no public parameterless constructor; the resolver cannot instantiate it.");
        // The cast cannot fail here, because the assignability assertion above has already thrown
        // for any type that does not implement IBlick.
        AssertValid((IBlick)Activator.CreateInstance(blickType)!);
    }

    public static void AssertValid(IBlick blick)
    {
        // Name is checked first because every later failure message quotes it.
        Assert.That(blick.Name, Is.Not.Null.And.Not.Empty, $"IBlick.Name must not be null or empty (type: {blick.GetType().FullName}).");
        AssertVersionValid(blick);
        AssertGroupValid(blick);
        AssertNavItemsValid(blick);
        AssertWidgetsValid(blick);
    }

    private static void AssertGroupValid(IBlick blick)
    {
        Assert.That(blick.Group, Is.Not.Null.And.Not.Empty, $"IBlick.Group must not be null or empty (Blick: '{blick.Name}'). Declare the registry group (a client code, 'TELTATRO', etc.); it must match the project's <BlickGroup>.");
    }

    private static void AssertVersionValid(IBlick blick)
    {
        Assert.That(blick.Version, Is.Not.Null.And.Not.Empty, $"IBlick.Version must not be null or empty (Blick: '{blick.Name}'). Declare the version as a parseable NuGet version string.");
        // TryParse accepts strings such as '2026.7.16.1' or '2026.7.16.1-c.tm.3'. A placeholder
        // value that happens to parse still fails on the next line.
        Assert.That(NuGetVersion.TryParse(blick.Version, out _), Is.True, $"IBlick.Version '{blick.Version}' on Blick '{blick.Name}' is not a parseable NuGet version string (e.g. '2026.7.16.1' or '2026.7.16.1-c.tm.3').");
        Assert.That(blick.Version, Is.Not.EqualTo(BlickAssemblyVersion.Placeholder), $"IBlick.Version on Blick '{blick.Name}' is the placeholder '{BlickAssemblyVersion.Placeholder}' — the version was not injected at pack time. Read it from the built assembly (BlickAssemblyVersion.Of) and pack with a server-minted '-p:Version='.");
    }

    private static void AssertNavItemsValid(IBlick blick)
    {
        // Calling ToList once means a lazily built sequence is enumerated only a single time. The
        // ?. turns a null result into a null list, so the assertion below reports it instead of
        // ToList throwing.
        List<BlickNavItem>? navItems = blick.GetNavItems()?.ToList();
        Assert.That(navItems, Is.Not.Null, $"IBlick.GetNavItems() returned null on Blick '{blick.Name}'; return an empty enumerable instead.");
        foreach (BlickNavItem item in navItems!)
        {
            Assert.That(item.Label, Is.Not.Null.And.Not.Empty, $"BlickNavItem.Label must not be null or empty (Blick: '{blick.Name}').");
            // A null Route is allowed and marks a group node. An empty string is rejected.
            if (item.Route != null)
            {
                Assert.That(item.Route, Is.Not.Empty, $"BlickNavItem.Route must not be empty when non-null (Blick: '{blick.Name}', Label: '{item.Label}'). Use null for group nodes.");
            }
            // Children are checked one level deep only; grandchildren are not visited.
            AssertNavChildrenValid(blick.Name, item);
        }
    }

    private static void AssertNavChildrenValid(string blickName, BlickNavItem item)
    {
        // A null Children collection is treated as a leaf with nothing to check.
        if (item.Children == null)
        {
            return;
        }
        foreach (BlickNavItem child in item.Children)
        {
            Assert.That(child.Label, Is.Not.Null.And.Not.Empty, $"BlickNavItem child Label must not be null or empty (Blick: '{blickName}', parent: '{item.Label}').");
            if (child.Route != null)
            {
                Assert.That(child.Route, Is.Not.Empty, $"BlickNavItem child Route must not be empty when non-null (Blick: '{blickName}', child: '{child.Label}').");
            }
        }
    }

    private static void AssertWidgetsValid(IBlick blick)
    {
        List<BlickWidget>? widgets = blick.GetWidgets()?.ToList();
        Assert.That(widgets, Is.Not.Null, $"IBlick.GetWidgets() returned null on Blick '{blick.Name}'; return an empty enumerable instead.");
        foreach (BlickWidget widget in widgets!)
        {
            Assert.That(widget.Title, Is.Not.Null.And.Not.Empty, $"BlickWidget.Title must not be null or empty (Blick: '{blick.Name}').");
            // ComponentType is only checked for null, not for which type it names.
            Assert.That(widget.ComponentType, Is.Not.Null, $"BlickWidget.ComponentType must not be null (Blick: '{blick.Name}', widget: '{widget.Title}').");
        }
    }
}
