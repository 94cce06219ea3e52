using System.Reflection;
using System.Runtime.Loader;
using TELTATRO.Blicks.Contracts;

namespace TELTATRO.Blicks.Resolver.Loading;

/// <summary>
/// The AssemblyLoadContext of one Blick: the assemblies in the Blick's folder load privately, the
/// contract assembly and everything else come from the default context.
/// </summary>
public sealed class BlickLoadContext : AssemblyLoadContext
{
    private readonly string folder;

    /// <summary>
    /// A context named 'Blick:&lt;name&gt;' over the folder holding the Blick's DLLs.
    /// </summary>
    public BlickLoadContext(string blickName, string folder) : base("Blick:" + blickName)
    {
        this.folder = folder;
    }

    protected override Assembly? Load(AssemblyName assemblyName)
    {
        // The contract always resolves from the default context so that IBlick has one identity.
        if (assemblyName.Name == typeof(IBlick).Assembly.GetName().Name)
        {
            return null;
        }
        string path = Path.Combine(folder, assemblyName.Name + ".dll");
        return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
    }
}
