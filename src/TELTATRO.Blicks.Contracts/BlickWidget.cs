namespace TELTATRO.Blicks.Contracts;

/// <summary>
/// A dashboard widget of a Blick: a title and the component that renders it.
/// </summary>
public sealed record BlickWidget(string Title, Type ComponentType);
