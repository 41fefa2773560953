/*
 * Declares command-line arguments that PowerArgs fills by name or by position (1 through 6),
 * giving the database, server connection options and license file path that satisfy
 * ISetDbLicenseParams.
 */
using PowerArgs;

namespace Evmeto.AutomationPortal.Db.Cmd
{
    /// <summary>
    /// Command line arguments for inserting a license file into the database.
    /// </summary>
    public class SetDbLicenseArgs : ISetDbLicenseParams
    {
        /// <summary>
        /// The first two bare arguments fill DbName and Host, and parsing fails if either is
        /// absent.
        /// </summary>
        [ArgRequired]
        [ArgPosition(1)]
        [ArgDescription("Name of the database to be configured.")]
        public required string DbName { get; set; }

        [ArgRequired]
        [ArgPosition(2)]
        [ArgDescription("SQL Server host name or IP address.")]
        public required string Host { get; set; }

        /// <summary>
        /// When no port is given, PowerArgs supplies 1433, the standard SQL Server port.
        /// </summary>
        [ArgDefaultValue(1433)]
        [ArgPosition(3)]
        [ArgDescription("SQL Server port.")]
        public int Port { get; set; }

        /// <summary>
        /// Encryption is on unless false is passed at position 4.
        /// </summary>
        [ArgDefaultValue(true)]
        [ArgPosition(4)]
        [ArgDescription("Specifies if communication with the database is encrypted.")]
        public bool Encrypt {  get; set; }

        [ArgDefaultValue(false)]
        [ArgPosition(5)]
        [ArgDescription("Specifies whether the SQL server certificate is trusted.")]
        public bool TrustServerCert { get; set; }

        /// <summary>
        /// ArgExistingFile makes parsing reject a path that doesn't name an existing file.
        /// </summary>
        [ArgRequired]
        [ArgPosition(6)]
        [ArgDescription("Path to the .KAPL license file for the Automation Portal.")]
        [ArgExistingFile]
        public required string LicensePath { get; set; }
    }
}
