namespace Evmeto.AutomationPortal.Db.Cmd;

/// <summary>
/// Console output that PowerArgs 4.0.3 does not offer.
/// </summary>
public static class ConsoleEx
{
    /// <summary>
    /// Writes the message as one line in yellow, then restores the colour.
    /// </summary>
    public static void WriteLineWarning(string message)
    {
        var color = Console.ForegroundColor;
        Console.ForegroundColor = ConsoleColor.Yellow;
        Console.WriteLine(message);
        Console.ForegroundColor = color;
    }
}
