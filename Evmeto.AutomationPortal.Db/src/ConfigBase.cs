/*
 * Base for configuration steps. It holds the logger used by the Log helpers, plus the folders that
 * hold the SQL and PowerShell scripts.
 */
namespace Evmeto.AutomationPortal.Db;

public abstract class ConfigBase
{
	protected ConfigBase(IConfigLogger logger)
	{
		Logger = logger;
		// These relative defaults resolve against the process working directory. Callers may set
		// other paths before use.
		SqlFolder = "./SQL";
		PsFolder = "./PS";
	}

	public string SqlFolder { get; set; }
	public string PsFolder { get; set; }

	protected void LogInfo(string message)
	{
		Logger.LogInfo(message);
	}

	protected void LogWarning(string message)
	{
		Logger.LogWarning(message);
	}

	protected void LogError(string message)
	{
		Logger.LogError(message);
	}

	protected IConfigLogger Logger { get; }
}
