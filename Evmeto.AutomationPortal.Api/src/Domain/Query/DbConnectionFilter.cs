/*
 * Declares which database connection fields a request can filter on: text filters for its
 * descriptive and server fields, an enum filter for the authentication type, and boolean filters
 * for its two flags.
 */
namespace Evmeto.AutomationPortal.Api.Domain.Query
{
    public class DbConnectionFilter : ObjectFilterBase
    {
        public StringFilter? Description { get; set; }
        public StringFilter? Name { get; set; }
        public StringFilter? Owner { get; set; }
        public StringFilter? DataSource { get; set; }
        public StringFilter? InitialCatalog { get; set; }
        public AuthenticationTypeFilter? AuthenticationType { get; set; }
        public BoolFilter? TrustServerCert { get; set; }
        public BoolFilter? ColumnEncryption { get; set; }
    }
}
