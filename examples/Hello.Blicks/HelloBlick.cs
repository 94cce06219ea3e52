using Hello.Blicks.Pages;
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.Blicks.Contracts;

namespace Hello.Blicks;

/// <summary>
/// The example Blick: one page, shown as a nav item and a widget, and one service.
/// </summary>
public sealed class HelloBlick : IBlick
{
    /// <inheritdoc />
    public string Name => "Hello.Blicks";

    /// <inheritdoc />
    public string Version => BlickAssemblyVersion.Of(typeof(HelloBlick).Assembly);

    /// <inheritdoc />
    public string Group => "TELTATRO";

    /// <inheritdoc />
    public IEnumerable<BlickNavItem> GetNavItems()
    {
        return [new BlickNavItem("Hello", null, [new BlickNavItem("Greeting", "/hello")])];
    }

    /// <inheritdoc />
    public IEnumerable<BlickWidget> GetWidgets()
    {
        return [new BlickWidget("Greeting", typeof(HelloPage))];
    }

    /// <inheritdoc />
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<IGreeter, Greeter>();
    }
}
