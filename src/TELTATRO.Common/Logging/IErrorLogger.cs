namespace TELTATRO.Common.Logging;

/// <summary>
/// Receives the errors that a component reports instead of throwing them.
/// </summary>
public interface IErrorLogger
{
    /// <summary>
    /// Reports one error.
    /// </summary>
    void LogError(string message);
}
