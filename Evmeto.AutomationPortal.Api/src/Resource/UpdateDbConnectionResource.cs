/*
 * Request body for updating a database connection: its name and description, data source and
 * catalog, an SqlAuthenticationType with user id and password, and flags. The bool fields are not
 * nullable, so an omitted flag arrives as false.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class UpdateDbConnectionResource
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public bool Deleted { get; set; }

        public string DataSource { get; set; }

        public string InitialCatalog { get; set; }

        public SqlAuthenticationType AuthenticationType { get; set; }

        public string UserId { get; set; }

        public string Password { get; set; }

        public bool TrustServerCert { get; set; }

        public bool ColumnEncryption { get; set; }
    }
}
