namespace TELTATRO.Blicks.Contracts;

/// <summary>
/// A navigation entry of a Blick. A null <paramref name="Route" /> marks a group node.
/// </summary>
public sealed record BlickNavItem(string Label, string? Route, IReadOnlyList<BlickNavItem>? Children = null);
