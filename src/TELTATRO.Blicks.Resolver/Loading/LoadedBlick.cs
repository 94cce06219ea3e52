using System.Reflection;
using TELTATRO.Blicks.Contracts;

namespace TELTATRO.Blicks.Resolver.Loading;

/// <summary>
/// A Blick the resolver loaded: its instance, its assembly and context, the resolved version, and the
/// folder of its static web assets (null when the package has none).
/// </summary>
public sealed record LoadedBlick(IBlick Blick, Assembly Assembly, BlickLoadContext? Context, string Version, string? WwwrootPath);
