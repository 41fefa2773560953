/*
 * Filter fields for list values: description and value as text, and the list id.
 */
namespace Evmeto.AutomationPortal.Api.Domain.Query
{
    public class ListValueFilter : ObjectFilterBase
    {
        public StringFilter? Description { get; set; }
        public StringFilter? Value { get; set; }
        public IdFilter? ListId { get; set; }
    }
}
