/*
 * Runs certificate tasks as PowerShell script files found in a given folder, and returns what each
 * script prints. Each public method checks its arguments and confirms the script file exists. It
 * then passes the certificate name and, where needed, the user or store name as named script
 * parameters. ExecuteScript starts powershell.exe, collects both output streams, and treats any
 * standard error text as failure.
 */
namespace Evmeto.AutomationPortal.Db;

using EnsureThat;
using System.Diagnostics;
using System.IO;

/// <summary>
/// PowerShell cert creation based on:
/// https://docs.microsoft.com/en-au/sql/relational-databases/security/encryption/configure-always-encrypted-using-powershell?view=sql-server-2017
/// </summary>
public class CertUtils
{
	/// <summary>
	/// Create and Update both call the same shared method with the same default script. The script
	/// alone decides whether the certificate is created or reconfigured.
	/// </summary>
	public static string CreateLocalMachineCert(
		string name,
		string user,
		string scriptFolder,
		string scriptFile = "ConfigureCertLocalMachine.ps1")
	{
		return ConfigureLocalMachineCert(name, user, scriptFolder, scriptFile);
	}

	public static string UpdateLocalMachineCert(
		string name,
		string user,
		string scriptFolder,
		string scriptFile = "ConfigureCertLocalMachine.ps1")
	{
		return ConfigureLocalMachineCert(name, user, scriptFolder, scriptFile);
	}

	/// <summary>
	/// Both the user and the script file name must be non-blank here. The full path is built only
	/// after these checks pass.
	/// </summary>
	private static string ConfigureLocalMachineCert(
		string name,
		string user,
		string scriptFolder,
		string scriptFile)
	{
		EnsureArg.IsNotNullOrWhiteSpace(name, nameof(name));
		EnsureArg.IsNotNullOrWhiteSpace(user, nameof(user));
		EnsureArg.IsNotNullOrWhiteSpace(scriptFolder, nameof(scriptFolder));
		EnsureArg.IsNotNullOrWhiteSpace(scriptFile, nameof(scriptFile));
		string scriptPath = Path.Combine(scriptFolder, scriptFile);
		// Checking the file first gives a clear error for a missing script, instead of a
		// PowerShell error read back from standard error.
		EnsureFile.Exists(scriptPath);
		return ExecuteScript("-File", scriptPath, "-Name", name, "-User", user);
	}

	public static bool UserCanReadCert(
		string name,
		string user,
		string scriptFolder,
		string scriptFile = "UserCanReadCert.ps1")
	{
		EnsureArg.IsNotNullOrWhiteSpace(name, nameof(name));
		EnsureArg.IsNotNullOrWhiteSpace(scriptFolder, nameof(scriptFolder));
		string scriptPath = Path.Combine(scriptFolder, scriptFile);
		EnsureFile.Exists(scriptPath);
		// The output must parse as a boolean, in any case. Any other output, including an empty
		// string, returns false rather than throwing.
		return bool.TryParse(ExecuteScript("-File", scriptPath, "-Name", name, "-User", user), out var canRead) && canRead;
	}

	public static string CreateUserCert(
		string name,
		string scriptFolder,
		string scriptFile = "ConfigureCertUser.ps1")
	{
		EnsureArg.IsNotNullOrWhiteSpace(name, nameof(name));
		EnsureArg.IsNotNullOrWhiteSpace(scriptFolder, nameof(scriptFolder));
		string scriptPath = Path.Combine(scriptFolder, scriptFile);
		EnsureFile.Exists(scriptPath);
		return ExecuteScript("-File", scriptPath, "-Name", name);
	}

	public static string GetCert(
		CertStoreEnum certStore,
		string name,
		string scriptFolder,
		string scriptFile = "GetCert.ps1")
	{
		EnsureArg.IsNotNullOrWhiteSpace(name, nameof(name));
		EnsureArg.IsNotNullOrWhiteSpace(scriptFolder, nameof(scriptFolder));
		string scriptPath = Path.Combine(scriptFolder, scriptFile);
		EnsureFile.Exists(scriptPath);
		// The store is passed by its enum name, for example "LocalMachine". An empty return is how
		// callers learn that no certificate was found.
		return ExecuteScript("-File", scriptPath, "-Name", name, "-CertStore", certStore.ToString());
	}

	public static string RemoveCert(
		CertStoreEnum certStore,
		string name,
		string scriptFolder,
		string scriptFile = "RemoveCert.ps1")
	{
		EnsureArg.IsNotNullOrWhiteSpace(name, nameof(name));
		EnsureArg.IsNotNullOrWhiteSpace(scriptFolder, nameof(scriptFolder));
		string scriptPath = Path.Combine(scriptFolder, scriptFile);
		EnsureFile.Exists(scriptPath);
		return ExecuteScript("-File", scriptPath, "-Name", name, "-CertStore", certStore.ToString());
	}

	/// <summary>
	/// The execution policy is set to Bypass for this one process, so it sets no policy on the
	/// machine. Arguments are added one by one to ArgumentList, so paths and names that contain
	/// spaces need no quoting.
	/// </summary>
	private static string ExecuteScript(params string?[] args)
	{
		var start = new ProcessStartInfo("powershell.exe")
		{
			RedirectStandardOutput = true,
			RedirectStandardError = true
		};
		start.ArgumentList.Add("-ExecutionPolicy");
		start.ArgumentList.Add("Bypass");
		foreach (string? arg in args)
		{
			// A null argument becomes an empty string, so its slot stays in place and later
			// name/value pairs keep their order.
			start.ArgumentList.Add(arg ?? string.Empty);
		}
		using var process = new Process();
		process.StartInfo = start;
		process.Start();
		// Standard error is drained concurrently so neither pipe can fill and block the script.
		var errorTask = process.StandardError.ReadToEndAsync();
		var result = process.StandardOutput.ReadToEnd();
		// Standard error is collected after standard output reaches end of stream.
		var error = errorTask.Result;
		// Only standard error text counts as failure here. A script that writes a warning to that
		// stream throws, even if it also printed a thumbprint.
		if (!string.IsNullOrEmpty(error))
		{
			throw new ApplicationException(error);
		}
		// Trim removes the newline that PowerShell puts after its output. That way a thumbprint
		// compares exactly, and a script that printed nothing yields an empty string.
		return result.Trim();
	}
}
