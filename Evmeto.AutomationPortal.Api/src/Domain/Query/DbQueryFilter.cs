/*
 * Filter fields for database queries: the connection id, plus description, name and owner as text.
 */
namespace Evmeto.AutomationPortal.Api.Domain.Query
{
    public class DbQueryFilter : ObjectFilterBase
    {
        public IdFilter? ConnectionId { get; set; }
        public StringFilter? Description { get; set; }
        public StringFilter? Name { get; set; }
        public StringFilter? Owner { get; set; }
    }
}
