/*
 * Carries the service IDs for an export as one nullable string.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ExportServiceQueryResource
    {
        public string? ServiceIds { get; set; }
    }
}
