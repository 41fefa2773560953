/*
 * Filter fields for lists: description, name and owner as text, and type as an integer.
 */
namespace Evmeto.AutomationPortal.Api.Domain.Query
{
    public class ListFilter : ObjectFilterBase
    {
        public StringFilter? Description { get; set; }
        public StringFilter? Name { get; set; }
        public StringFilter? Owner { get; set; }
        public IntFilter? Type { get; set; }
    }
}
