/*
 * Wraps one tracked DatabaseConnection and changes it in place, with each setter reporting whether
 * anything changed. SetModifiedFields combines the field setters and stamps Updated once if any of
 * them changed something. SetDeleted stamps Updated on its own. Nothing is saved here.
 */
using System;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.DbConnection
{
    /// <summary>
    /// Applies an update to one database connection. A null string in the request is left
    /// unchanged; the flags and the authentication type are always compared and applied.
    /// </summary>
    public class UpdateDbConnectionSetter
    {
        private readonly Common.Domain.Model.DatabaseConnection _dbConnection;

        public UpdateDbConnectionSetter(Common.Domain.Model.DatabaseConnection dbConnection)
        {
            EnsureArg.IsNotNull(dbConnection, nameof(dbConnection));

            _dbConnection = dbConnection;
        }

        /// <summary>
        /// Returns false and leaves Updated alone when the flag already has the requested value, so
        /// a repeated delete reads as no change.
        /// </summary>
        public bool SetDeleted(bool deleted)
        {
            if (_dbConnection.Deleted == deleted)
            {
                return false;
            }

            _dbConnection.Deleted = deleted;
            _dbConnection.Updated = DateTime.UtcNow;
            return true;
        }

        public bool SetModifiedFields(UpdateDbConnectionResource updateDbConnection)
        {
            EnsureArg.IsNotNull(updateDbConnection, nameof(updateDbConnection));

            var changed = false;

            // |= keeps every setter running. Strings other than the password are stored trimmed,
            // as on create.
            changed |= SetString(updateDbConnection.Name, _dbConnection.Name, v => _dbConnection.Name = v.Trim());
            changed |= SetString(updateDbConnection.Description, _dbConnection.Description, v => _dbConnection.Description = v.Trim());
            changed |= SetString(updateDbConnection.DataSource, _dbConnection.DataSource, v => _dbConnection.DataSource = v.Trim());
            changed |= SetString(updateDbConnection.InitialCatalog, _dbConnection.InitialCatalog, v => _dbConnection.InitialCatalog = v.Trim());
            changed |= SetString(updateDbConnection.UserId, _dbConnection.UserId, v => _dbConnection.UserId = v.Trim());
            changed |= SetString(updateDbConnection.Password, _dbConnection.Password, v => _dbConnection.Password = v);
            changed |= SetAuthenticationType(updateDbConnection.AuthenticationType);
            changed |= SetTrustServerCert(updateDbConnection.TrustServerCert);
            changed |= SetColumnEncryption(updateDbConnection.ColumnEncryption);

            // One timestamp covers the whole update; the individual setters never set Updated
            // themselves.
            if (changed)
            {
                _dbConnection.Updated = DateTime.UtcNow;
            }

            return changed;
        }

        /// <summary>
        /// Only null means leave unchanged, so an empty string differs from a non-empty current
        /// value and is applied. The comparison is ordinal and uses the untrimmed request value.
        /// For example, " Sales" against a stored "Sales" counts as a change and bumps Updated,
        /// although the trimmed result is the same.
        /// </summary>
        private static bool SetString(string newValue, string currentValue, Action<string> set)
        {
            if (newValue == null || newValue.Equals(currentValue, StringComparison.Ordinal))
            {
                return false;
            }

            set(newValue);
            return true;
        }

        /// <summary>
        /// Any value that differs from the stored one is applied, and there is no unchanged marker
        /// as there is for strings. A request must therefore repeat the current type,
        /// TrustServerCert and ColumnEncryption to keep them.
        /// </summary>
        private bool SetAuthenticationType(SqlAuthenticationType newValue)
        {
            if (newValue == _dbConnection.AuthenticationType)
            {
                return false;
            }

            _dbConnection.AuthenticationType = newValue;
            return true;
        }

        private bool SetTrustServerCert(bool newValue)
        {
            if (newValue == _dbConnection.TrustServerCert)
            {
                return false;
            }

            _dbConnection.TrustServerCert = newValue;
            return true;
        }

        private bool SetColumnEncryption(bool newValue)
        {
            if (newValue == _dbConnection.ColumnEncryption)
            {
                return false;
            }

            _dbConnection.ColumnEncryption = newValue;
            return true;
        }
    }
}
