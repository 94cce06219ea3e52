namespace TELTATRO.Blicks.Resolver.Selection;

/// <summary>
/// The Blicks to load, each with a NuGet version range string.
/// </summary>
public sealed record SelectedVersions(IReadOnlyList<(string BlickName, string Version)> Items)
{
    /// <summary>
    /// A selection of the given Blicks.
    /// </summary>
    public static SelectedVersions Of(params (string BlickName, string Version)[] items)
    {
        return new SelectedVersions(items);
    }
}
