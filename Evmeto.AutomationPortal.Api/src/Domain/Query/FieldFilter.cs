/*
 * Filterable properties of a field: name and help text as strings, the offering id, an integer
 * type, and the required and query-input flags.
 */
namespace Evmeto.AutomationPortal.Api.Domain.Query
{
    public class FieldFilter : ObjectFilterBase
    {
        public StringFilter? Name { get; set; }
        public IdFilter? OfferingId { get; set; }
        public StringFilter? HelpText { get; set; }
        public BoolFilter? Required { get; set; }
        public IntFilter? Type { get; set; }
        public BoolFilter? IsQueryInput { get; set; }
    }
}
