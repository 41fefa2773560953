/*
 * Holds an OfferingId, which defaults to zero, and an optional FieldIds string.
 */
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ExportFieldQueryResource
    {
        public int OfferingId { get; set; }
        public string? FieldIds { get; set; }
    }
}
