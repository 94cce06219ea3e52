using Microsoft.Extensions.DependencyInjection;

namespace TELTATRO.Blicks.Contracts;

/// <summary>
/// A Blick plug-in as the shell sees it. The shell loads each Blick into its own AssemblyLoadContext;
/// this contract stays in the default context so that every Blick shares one IBlick type.
/// </summary>
public interface IBlick
{
    /// <summary>
    /// The Blick's name, as its package is named.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// The Blick's NuGet version string.
    /// </summary>
    string Version { get; }

    /// <summary>
    /// The registry group the Blick belongs to.
    /// </summary>
    string Group { get; }

    /// <summary>
    /// The navigation entries the shell shows for this Blick.
    /// </summary>
    IEnumerable<BlickNavItem> GetNavItems();

    /// <summary>
    /// The widgets this Blick offers to the shell's dashboard.
    /// </summary>
    IEnumerable<BlickWidget> GetWidgets();

    /// <summary>
    /// Registers the Blick's services with the shell's container.
    /// </summary>
    void ConfigureServices(IServiceCollection services);
}
