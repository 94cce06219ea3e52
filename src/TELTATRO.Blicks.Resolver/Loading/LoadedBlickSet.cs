namespace TELTATRO.Blicks.Resolver.Loading;

/// <summary>
/// What one resolver run loaded, and a message for each selected Blick it could not.
/// </summary>
public sealed class LoadedBlickSet
{
    /// <summary>
    /// The Blicks that loaded.
    /// </summary>
    public List<LoadedBlick> Loaded { get; } = new();

    /// <summary>
    /// Why each other Blick did not load.
    /// </summary>
    public List<string> Unresolved { get; } = new();

    /// <summary>
    /// True when every selected Blick loaded.
    /// </summary>
    public bool IsReady => Unresolved.Count == 0;
}
