using System.Reflection;

namespace TELTATRO.Blicks.Contracts;

/// <summary>
/// Reads a Blick's version from its built assembly.
/// </summary>
public static class BlickAssemblyVersion
{
    /// <summary>
    /// The version a Blick project declares until the pack injects the real one.
    /// </summary>
    public const string Placeholder = "0.0.0-placeholder";

    /// <summary>
    /// The assembly's informational version without the '+' build metadata the SDK appends.
    /// </summary>
    public static string Of(Assembly assembly)
    {
        string version = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? string.Empty;
        return version.Split('+')[0];
    }
}
