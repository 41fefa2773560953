/*
 * Adds field-specific filters to the shared object filter base, so a field query can be narrowed
 * by name, owning offering, help text, required flag, type and query-input flag.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class FieldFilterResource : ObjectFilterResourceBase
    {
        [FromQuery(Name = "name")]
        public StringFilter? Name { get; set; }

        [FromQuery(Name = "offeringId")]
        public IdFilter? OfferingId { get; set; }

        [FromQuery(Name = "helpText")]
        public StringFilter? HelpText { get; set; }

        [FromQuery(Name = "required")]
        public BoolFilter? Required { get; set; }

        /// <summary>
        /// Uses an integer filter, although FieldResource exposes Type as the FieldType enum.
        /// </summary>
        [FromQuery(Name = "type")]
        public IntFilter? Type { get; set; }

        [FromQuery(Name = "isQueryInput")]
        public BoolFilter? IsQueryInput { get; set; }
    }
}
