namespace Hello.Blicks;

/// <summary>
/// Makes the greeting the Hello page shows.
/// </summary>
public interface IGreeter
{
    /// <summary>
    /// A greeting for the given name.
    /// </summary>
    string Greet(string name);
}

/// <summary>
/// The Blick's <see cref="IGreeter" />.
/// </summary>
public sealed class Greeter : IGreeter
{
    /// <inheritdoc />
    public string Greet(string name)
    {
        return $"Hello, {name}!";
    }
}
