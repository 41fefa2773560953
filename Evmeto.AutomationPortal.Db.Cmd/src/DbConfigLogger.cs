namespace Evmeto.AutomationPortal.Db.Cmd;

/// <summary>
/// Class to support logging.
/// </summary>
public class DbConfigLogger : IConfigLogger
{
    /// <inheritdoc />
    public void LogInfo(string message)
        => Console.WriteLine(message);

    /// <inheritdoc />
    public void LogWarning(string message)
        => ConsoleEx.WriteLineWarning(message);

    /// <inheritdoc />
    public void LogError(string message)
        => Console.Error.WriteLine(message);
}
