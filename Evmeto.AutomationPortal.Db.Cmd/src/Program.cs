using PowerArgs;

namespace Evmeto.AutomationPortal.Db.Cmd;

public static class Program
{
    /// <summary>
    /// Runs the action named by the first argument. Argument errors are written with the usage by
    /// PowerArgs; a failing command logs its error. Either gives exit code 1.
    /// </summary>
    public static int Main(string[] args)
    {
        try
        {
            var action = Args.InvokeAction<DbCmdActions>(args);
            return action.HandledException == null ? 0 : 1;
        }
        catch (Exception ex)
        {
            new DbConfigLogger().LogError(ex.Message);
            return 1;
        }
    }
}
