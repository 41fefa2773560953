/*
 * Brings a database up to the newest scripted level by reading its stored version and running each
 * later version's SQL folder in order. UpdateDb checks the connection and reads the version
 * through the IDbUtils instance. It then hands the version to the private overload, which builds
 * an ordered list of UpdateInfo steps. For each step it runs an optional schema script, then a
 * data script, then pushes the files of the step's Data subfolder, all taken from
 * SqlFolder/<version>. A stored version ending in .SCHEMA means that version's schema already ran,
 * so the plan repeats that version without its schema script.
 */
using System.Collections.Generic;
using System.IO;
using EnsureThat;

namespace Evmeto.AutomationPortal.Db;

public abstract class DbUpdate : ConfigBase, IDbUpdate
{
    private readonly IDbUpdateParams _params;
    /// <summary>
    /// Every database call of the update goes through this one instance; the first constructor
    /// builds it from the management connection string, the second takes it ready-made.
    /// </summary>
    private readonly IDbUtils _dbManager;

    protected DbUpdate(IDbUpdateParams @params,
        IConnectionStrFactory connectionStrFactory,
        IConfigLogger logger) : base(logger)
    {
        EnsureArg.IsNotNull(@params, nameof(@params));
        EnsureArg.IsNotNull(connectionStrFactory, nameof(connectionStrFactory));
        EnsureArg.IsNotNull(logger, nameof(logger));

        _params = @params;
        // Uses the factory's ManageDbConnectionStr; DbUtils rejects a null or blank string here,
        // before any update starts.
        _dbManager = new DbUtils(connectionStrFactory.ManageDbConnectionStr);
    }

    protected DbUpdate(IDbUpdateParams @params,
        IDbUtils dbUtils,
        IConfigLogger logger) : base(logger)
    {
        EnsureArg.IsNotNull(@params, nameof(@params));
        EnsureArg.IsNotNull(dbUtils, nameof(dbUtils));
        EnsureArg.IsNotNull(logger, nameof(logger));

        _params = @params;
        _dbManager = dbUtils;
    }

    /// <summary>
    /// Order matters: the connection check fails fast before anything is read, and the version read
    /// here decides every step that follows.
    /// </summary>
    public void UpdateDb()
    {
        LogInfo("Checking DB connection...");
        _dbManager.CheckConnection();

        LogInfo("Retrieving existing DB version...");
        var dbVersion = _dbManager.GetDbVersion();
        LogInfo("Detected installed DB version " + dbVersion);

        UpdateDb(dbVersion);

        LogInfo("Completed successfully.");
    }

    private void UpdateDb(string dbVersion)
    {
        // True unless the stored version ends in .SCHEMA; it only affects the first step of the
        // plan, since every later UpdateInfo uses the default of true.
        var updateSchema = dbVersion.EndsWith(".SCHEMA") == false;
        // Steps a .SCHEMA version back one level so the switch below starts at the version whose
        // schema already ran. Example: 4.3.SCHEMA gives normalizedVersion 4.2 and updateSchema
        // false, so the first step is 4.3 with data only, then 4.3.2 onward in full.
        var normalizedVersion = dbVersion switch
        {
            "4.1.SCHEMA" => "4.0",
            "4.2.SCHEMA" => "4.1",
            "4.3.SCHEMA" => "4.2",
            "4.3.2.SCHEMA" => "4.3",
            "4.4.SCHEMA" => "4.3.2",
            "4.5.SCHEMA" => "4.4",
            "4.6.SCHEMA" => "4.5",
            "4.6.1.SCHEMA" => "4.6",
            "4.6.2.SCHEMA" => "4.6.1",
            "4.6.3.SCHEMA" => "4.6.2",
            _ => dbVersion
        };

        var updateInfos = new List<UpdateInfo>();

        // Each case lists every later version up to 4.6.3 in ascending order; any value not
        // matched, such as 4.6.3 itself or an unrecognised string, leaves the list empty, so only
        // the log lines run. Adding a version means a new case, a new last entry in every case and
        // a new .SCHEMA mapping above.
        switch (normalizedVersion)
        {
            case "4.0":
                updateInfos.Add(new UpdateInfo("4.1", updateSchema));
                updateInfos.Add(new UpdateInfo("4.2"));
                updateInfos.Add(new UpdateInfo("4.3"));
                updateInfos.Add(new UpdateInfo("4.3.2"));
                updateInfos.Add(new UpdateInfo("4.4"));
                updateInfos.Add(new UpdateInfo("4.5"));
                updateInfos.Add(new UpdateInfo("4.6"));
                updateInfos.Add(new UpdateInfo("4.6.1"));
                updateInfos.Add(new UpdateInfo("4.6.2"));
                updateInfos.Add(new UpdateInfo("4.6.3"));
                break;
            case "4.1":
                updateInfos.Add(new UpdateInfo("4.2", updateSchema));
                updateInfos.Add(new UpdateInfo("4.3"));
                updateInfos.Add(new UpdateInfo("4.3.2"));
                updateInfos.Add(new UpdateInfo("4.4"));
                updateInfos.Add(new UpdateInfo("4.5"));
                updateInfos.Add(new UpdateInfo("4.6"));
                updateInfos.Add(new UpdateInfo("4.6.1"));
                updateInfos.Add(new UpdateInfo("4.6.2"));
                updateInfos.Add(new UpdateInfo("4.6.3"));
                break;
            case "4.2":
                updateInfos.Add(new UpdateInfo("4.3", updateSchema));
                updateInfos.Add(new UpdateInfo("4.3.2"));
                updateInfos.Add(new UpdateInfo("4.4"));
                updateInfos.Add(new UpdateInfo("4.5"));
                updateInfos.Add(new UpdateInfo("4.6"));
                updateInfos.Add(new UpdateInfo("4.6.1"));
                updateInfos.Add(new UpdateInfo("4.6.2"));
                updateInfos.Add(new UpdateInfo("4.6.3"));
                break;
            case "4.3":
                updateInfos.Add(new UpdateInfo("4.3.2", updateSchema));
                updateInfos.Add(new UpdateInfo("4.4"));
                updateInfos.Add(new UpdateInfo("4.5"));
                updateInfos.Add(new UpdateInfo("4.6"));
                updateInfos.Add(new UpdateInfo("4.6.1"));
                updateInfos.Add(new UpdateInfo("4.6.2"));
                updateInfos.Add(new UpdateInfo("4.6.3"));
                break;
            case "4.3.2":
                updateInfos.Add(new UpdateInfo("4.4", updateSchema));
                updateInfos.Add(new UpdateInfo("4.5"));
                updateInfos.Add(new UpdateInfo("4.6"));
                updateInfos.Add(new UpdateInfo("4.6.1"));
                updateInfos.Add(new UpdateInfo("4.6.2"));
                updateInfos.Add(new UpdateInfo("4.6.3"));
                break;
            case "4.4":
                updateInfos.Add(new UpdateInfo("4.5", updateSchema));
                updateInfos.Add(new UpdateInfo("4.6"));
                updateInfos.Add(new UpdateInfo("4.6.1"));
                updateInfos.Add(new UpdateInfo("4.6.2"));
                updateInfos.Add(new UpdateInfo("4.6.3"));
                break;
            case "4.5":
                updateInfos.Add(new UpdateInfo("4.6", updateSchema));
                updateInfos.Add(new UpdateInfo("4.6.1"));
                updateInfos.Add(new UpdateInfo("4.6.2"));
                updateInfos.Add(new UpdateInfo("4.6.3"));
                break;
            case "4.6":
                updateInfos.Add(new UpdateInfo("4.6.1", updateSchema));
                updateInfos.Add(new UpdateInfo("4.6.2"));
                updateInfos.Add(new UpdateInfo("4.6.3"));
                break;
            case "4.6.1":
                updateInfos.Add(new UpdateInfo("4.6.2", updateSchema));
                updateInfos.Add(new UpdateInfo("4.6.3"));
                break;
            case "4.6.2":
                updateInfos.Add(new UpdateInfo("4.6.3", updateSchema));
                break;
        }

        // Steps run strictly in list order; an exception from any script stops the loop and leaves
        // later versions unapplied.
        foreach (UpdateInfo updateInfo in updateInfos)
        {
            LogInfo($"Updating to {updateInfo.Version}...");

            if (updateInfo.UpdateSchema)
            {
                // The version passed carries the .SCHEMA suffix, which DbUtils.UpdateSchema writes
                // into ConfigSettings inside the script's transaction, so a failure in the later
                // data step leaves that marker for the next run to resume from.
                _dbManager.UpdateSchema($"{updateInfo.Version}.SCHEMA",
                    _params.ColumnEncryptKey,
                    Path.Combine(SqlFolder, updateInfo.Version),
                    "Update Schema.sql");
            }
            else
            {
                LogInfo("No schema update...");
            }

            // Unlike the schema script, the data script must exist; DbUtils.UpdateData throws
            // FileNotFoundException when it is missing.
            _dbManager.UpdateData(updateInfo.Version ?? "",
                _params.ColumnEncryptKey,
                Path.Combine(SqlFolder, updateInfo.Version),
                "Update Data.sql");

            // Runs after both scripts and writes each file of SqlFolder/<version>/Data into its
            // matching FileContent row; a version without that folder is skipped.
            _dbManager.UpdateFileContent(Path.Combine(SqlFolder, updateInfo.Version, "Data"));
        }
    }
}

/// <summary>
/// One step of the plan: the version folder to run and whether its schema script runs; the schema
/// step is on unless turned off.
/// </summary>
internal class UpdateInfo
{
    public UpdateInfo(string version,
        bool updateSchema = true)
    {
        Version = version;
        UpdateSchema = updateSchema;
    }

    public string Version { get; }

    public bool UpdateSchema { get; }
}
