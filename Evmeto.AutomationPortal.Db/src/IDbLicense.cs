/*
 * Contract for applying a database license through one parameterless call.
 */
namespace Evmeto.AutomationPortal.Db;

public interface IDbLicense
{
    void SetLicense();
}
