/*
 * Loads a chosen list of Blick name/version pairs together and asserts that they work as one set.
 * The loader must report the set ready, each loaded Blick must pass LoadedBlickAssert.IsValid, and
 * no route template may be registered more than once. Loading runs with fail-fast off, so every
 * unresolved item is collected into the readiness failure message. Routes are found by reflecting
 * over each loaded assembly for RouteAttribute instances.
 */
using TELTATRO.Blicks.Resolver.Loading;
using TELTATRO.Blicks.TestKit.Assertions;
using TELTATRO.Common.Logging;
using NUnit.Framework;

namespace TELTATRO.Blicks.TestKit.Harnesses;

/// <summary>
/// Asserts that a selected set of Blick versions is valid as a complete unit.
/// </summary>
public static class BlickCombinationHarness
{
    public static async Task<LoadedBlickSet> AssertCombinationValid(IEnumerable<(string BlickName, string Version)> items, string packageDirectory, string testTempDir, IErrorLogger? logger = null)
    {
        List<(string, string)> entries = items.ToList();
        // Passing false disables fail-fast, so the resolver keeps going and set.Unresolved can
        // list every problem, not just the first.
        var set = await BlickLoadHarness.Load(entries, packageDirectory, testTempDir, logger, false);
        // The message argument is built eagerly, even when the set is ready.
        Assert.That(set.IsReady, Is.True, BuildUnreadyMessage(set, entries));
        foreach (var loaded in set.Loaded)
        {
            LoadedBlickAssert.IsValid(loaded);
        }
        AssertNoRouteDuplicates(set);
        return set;
    }

    private static void AssertNoRouteDuplicates(LoadedBlickSet set)
    {
        // Routes are grouped ignoring case. For example, if A declares '/orders' and B declares
        // '/Orders', they form one group of two and are reported as a collision. A Blick that
        // declares the same template on two components collides with itself.
        var collisions = set.Loaded.Select(loaded => new
        {
            BlickName = loaded.Blick.Name,
            Routes = CollectRoutes(loaded)
        }).SelectMany(entry => entry.Routes.Select(route => (RouteTemplate: route, entry.BlickName))).GroupBy(entry => entry.RouteTemplate, StringComparer.OrdinalIgnoreCase).Where(group => group.Count() > 1).ToList();
        if (collisions.Count == 0)
        {
            return;
        }
        var details = collisions.Select(group => {
            var owners = string.Join(", ", group.Select(entry => "'" + entry.BlickName + "'"));
            return "  Route '" + group.Key + "' is registered by multiple Blicks: " + owners;
        });
        Assert.Fail("Route collision detected in the selected Blick set — these routes are registered by more than one Blick:\n" + string.Join("\n", details) + "\nA route must belong to exactly one Blick. Fix the duplicate before promoting this selection.");
    }

    private static IReadOnlyList<string> CollectRoutes(LoadedBlick loaded)
    {
        List<string> routes = new List<string>();
        // If any type in the assembly cannot be loaded, GetTypes throws
        // ReflectionTypeLoadException, and that exception ends the check.
        foreach (Type type in loaded.Assembly.GetTypes())
        {
            foreach (object attribute in type.GetCustomAttributes(false))
            {
                // Matching on the full type-name string, rather than on type identity, also
                // matches a RouteAttribute type loaded in a different load context.
                if (!string.Equals(attribute.GetType().FullName, "Microsoft.AspNetCore.Components.RouteAttribute", StringComparison.Ordinal))
                {
                    continue;
                }
                // The Template property is read through reflection to match the name-based lookup.
                // Null or empty templates are skipped.
                if (attribute.GetType().GetProperty("Template")?.GetValue(attribute) is string template && !string.IsNullOrEmpty(template))
                {
                    routes.Add(template);
                }
            }
        }
        return routes;
    }

    private static string BuildUnreadyMessage(LoadedBlickSet set, IEnumerable<(string Name, string Version)> requested)
    {
        // Missing names are found by comparing the requested names, ignoring case, with each
        // loaded assembly's simple name. For example, requesting {A, B} when only assembly A
        // loaded gives ' Did not load: B.'
        HashSet<string> requestedNames = requested.Select(e => e.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        IEnumerable<string> loadedNames = set.Loaded.Select(loaded => loaded.Assembly.GetName().Name ?? string.Empty);
        List<string> missing = requestedNames.Except(loadedNames, StringComparer.OrdinalIgnoreCase).ToList();
        string missingText = missing.Count > 0 ? " Did not load: " + string.Join(", ", missing) + "." : string.Empty;
        string unresolvedText = set.Unresolved.Count > 0 ? "\nUnresolved: " + string.Join("; ", set.Unresolved) : string.Empty;
        return $"LoadedBlickSet is not ready after loading {requestedNames.Count} selected Blick version(s). Loaded {set.Loaded.Count}, unresolved {set.Unresolved.Count}.{missingText}{unresolvedText}";
    }
}
