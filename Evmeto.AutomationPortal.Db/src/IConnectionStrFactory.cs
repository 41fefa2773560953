namespace Evmeto.AutomationPortal.Db;

/// <summary>
/// The three connection strings of a setup job: one to create or drop the database, one to manage
/// it once created, and the one the portal itself uses (written into the appsettings files).
/// </summary>
public interface IConnectionStrFactory
{
    string CreateDbConnectionStr { get; }

    string ManageDbConnectionStr { get; }

    string PortalDbConnectionStr { get; }
}
