/*
 * Carries the single offering ID that an offering-trigger export request names.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ExportOfferingTriggerQueryResource
    {
        public int OfferingId { get; set; }
    }
}
