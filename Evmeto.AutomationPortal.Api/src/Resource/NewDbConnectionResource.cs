/*
 * Payload for creating a database connection. It holds a name and description, the server as
 * DataSource and the database as InitialCatalog, an authentication mode with user id and password,
 * and flags for trusting the server certificate and for column encryption.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class NewDbConnectionResource
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string DataSource { get; set; }

        public string InitialCatalog { get; set; }

        public SqlAuthenticationType AuthenticationType { get; set; }

        public string UserId { get; set; }

        public string Password { get; set; }

        public bool TrustServerCert { get; set; }

        public bool ColumnEncryption { get; set; }
    }
}
